/*
 * Walks a backslash-separated registry path from a root key one segment at a time, keeping each
 * key it opens so that disposal closes them all. The static hive properties, OpenSubKey and
 * CreateSubKey each return a new wrapper. OpenKey and CreateKey reset the walk and return the same
 * instance, so they chain straight into a using block. Failure shows up as a null CurrentKey
 * rather than an exception, and the root key itself is never closed by the wrapper.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ObroVik.Projects.Common
{
	internal partial class OBDELIXRegistry : IDisposable
	{
		/// <summary>
		/// Holds the keys opened by the latest walk, in path order; the root is not in this list.
		/// </summary>
		private ArrayList keys;
		private RegistryKey rootKey;
		/// <summary>
		/// Holds the deepest key reached by the latest walk, or null when the walk failed.
		/// </summary>
		private RegistryKey currentKey;

		private OBDELIXRegistry(RegistryKey rootKey)
		{
			this.rootKey = rootKey;
			keys = new ArrayList();
			currentKey = this.rootKey;
		}

        public static OBDELIXRegistry ClassesRoot
        {
            get
            {
                return new OBDELIXRegistry(Registry.ClassesRoot);
            }
        }
        public static OBDELIXRegistry CurrentUser
        {
            get
            {
                return new OBDELIXRegistry(Registry.CurrentUser);
            }
        }
        public static OBDELIXRegistry LocalMachine
        {
            get
            {
                return new OBDELIXRegistry(Registry.LocalMachine);
            }
        }
        public static OBDELIXRegistry Users
        {
            get
            {
                return new OBDELIXRegistry(Registry.Users);
            }
        }

        /// <summary>
        /// The finalizer passes false, so it closes nothing. Keys are closed only through
        /// IDisposable.Dispose, for example at the end of a using block.
        /// </summary>
        ~OBDELIXRegistry()
        {
            Dispose(false);
        }

        void IDisposable.Dispose()
        {
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Free();
            }
            ;
        }

        /// <summary>
        /// Closes keys deepest first and empties the list. currentKey is left as it is, so after
        /// disposal it refers to a closed key.
        /// </summary>
        private void Free()
        {
            RegistryKey key;
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                key = keys[i] as RegistryKey;
                if (key != null)
                {
                    key.Close();
                    ((IDisposable)key).Dispose();
                }
                ;
            }
            keys.Clear();
            ;
        }

        public RegistryKey CurrentKey
        {
            get
            {
                return currentKey;
            }
        }

        /// <summary>
        /// The new wrapper starts from rootKey's current key without owning it, so rootKey must
        /// stay undisposed while the result is in use.
        /// </summary>
        public static OBDELIXRegistry OpenSubKey(OBDELIXRegistry rootKey, string name, bool writable)
        {
            OBDELIXRegistry r = new OBDELIXRegistry(rootKey.CurrentKey);
            return r.OpenKey(name, writable);
        }

        public static OBDELIXRegistry CreateSubKey(OBDELIXRegistry rootKey, string name)
        {
            OBDELIXRegistry r = new OBDELIXRegistry(rootKey.CurrentKey);
            return r.CreateKey(name);
        }

        /// <summary>
        /// For "A\B\C" where B is missing: A is opened and kept, the B lookup returns null, the
        /// loop stops and Free closes A, leaving CurrentKey null. Any exception during the walk
        /// ends the same way.
        /// </summary>
        public OBDELIXRegistry OpenKey(string name, bool writable)
        {
            currentKey = null;
            string[] dirs = name.Split('\\');
            Free();
            if (dirs.Length != 0)
            {
                try
                {
                    currentKey = rootKey;
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        currentKey = currentKey.OpenSubKey(dirs[i], writable);
                        if (currentKey == null)
							break;
						else
							keys.Add(currentKey);
                    }
                    ;
                }
                catch
                {
                    currentKey = null;
                }
                if (currentKey == null)
                {
                    Free();
                }
                ;
            }
            ;
            return this;
        }

        /// <summary>
        /// Performs the same walk as OpenKey, except that each missing segment is created, and the
        /// keys it returns are open for writing.
        /// </summary>
        public OBDELIXRegistry CreateKey(string name)
        {
            currentKey = null;
            string[] dirs = name.Split('\\');
            Free();
            if (dirs.Length != 0)
            {
                try
                {
                    currentKey = rootKey;
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        currentKey = currentKey.CreateSubKey(dirs[i]);
                        if (currentKey == null)
							break;
						else
							keys.Add(currentKey);
                    }
                    ;
                }
                catch
                {
                    currentKey = null;
                }
                if (currentKey == null)
                {
                    Free();
                }
                ;
            }
            ;
            return this;
        }
	}
}
