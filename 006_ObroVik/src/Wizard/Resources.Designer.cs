namespace ObroVik.Wizard {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObroVik.Wizard.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   extension.vsixmanifest of the package for Visual Studio before 15 ($Version$: assembly version).
        /// </summary>
        internal static string extension {
            get {
                return ResourceManager.GetString("extension", resourceCulture);
            }
        }

        /// <summary>
        ///   extension.vsixmanifest for Visual Studio 15 and 16.
        /// </summary>
        internal static string extension2 {
            get {
                return ResourceManager.GetString("extension2", resourceCulture);
            }
        }

        /// <summary>
        ///   extension.vsixmanifest for Visual Studio 2022.
        /// </summary>
        internal static string extension3 {
            get {
                return ResourceManager.GetString("extension3", resourceCulture);
            }
        }

        /// <summary>
        ///   ObroVik.OBDELIXWizard.pkgdef: the package registration for Visual Studio before 15.
        /// </summary>
        internal static string pkgdef {
            get {
                return ResourceManager.GetString("pkgdef", resourceCulture);
            }
        }

        /// <summary>
        ///   ObroVik.VSPackage.pkgdef for Visual Studio 15 and 16.
        /// </summary>
        internal static string pkgdef2 {
            get {
                return ResourceManager.GetString("pkgdef2", resourceCulture);
            }
        }

        /// <summary>
        ///   ObroVik.VSPackage.pkgdef for Visual Studio 2022.
        /// </summary>
        internal static string pkgdef3 {
            get {
                return ResourceManager.GetString("pkgdef3", resourceCulture);
            }
        }
    }
}
