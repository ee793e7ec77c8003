/*
 * Wraps an optional custom-action object and forwards each updater event to the object's public
 * instance method of the same name. The method is matched by the runtime types of the arguments
 * passed. Nothing happens when the object is null, has been disposed, or lacks a matching method,
 * so callers can fire every event unconditionally. An exception thrown inside the called method
 * reaches the caller unwrapped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ObroVik.Deployment.Updater
{
	/// <summary>
	/// The publisher's custom-action object (caAssemblyPath/caAssemblyClassName), called late-bound:
	/// each Do... call runs the object's public method of the same name with the bundle context,
	/// which the method may change; a method the object does not have is skipped.
	/// </summary>
	internal class CAWrapper : IDisposable
	{
		/// <summary>
		/// May be null from the start; Dispose also sets it to null, which turns every later Do...
		/// call into a no-op.
		/// </summary>
		private object bundleHost;

		public CAWrapper(object bundleHost)
		{
			this.bundleHost = bundleHost;
		}

		private void Call(string name, params object[] args)
		{
			if (this.bundleHost == null)
				return;
			// The lookup signature is built from the arguments' runtime types; with no arguments,
			// as for DoUpdaterInstallationCancelled, a parameterless method is looked up.
			Type[] types = new Type[args.Length];
			for (int i = 0; i < args.Length; i++)
				types[i] = args[i].GetType();
			MethodInfo method = this.bundleHost.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, types, null);
			if (method == null)
				return;
			try
			{
				method.Invoke(this.bundleHost, args);
			}
			catch (TargetInvocationException e)
			{
				// Rethrows what the custom method itself threw, so callers see that exception
				// rather than the reflection wrapper.
				throw e.InnerException ?? e;
			}
		}

		public void DoInitialize(Dictionary<string, object> bundleContext)
		{
			this.Call("DoInitialize", bundleContext);
		}

		public void DoDownloaderProgress(Dictionary<string, object> bundleContext)
		{
			this.Call("DoDownloaderProgress", bundleContext);
		}

		public void DoMSIProgress(Dictionary<string, object> bundleContext)
		{
			this.Call("DoMSIProgress", bundleContext);
		}

		public void DoShowRunningApplicationsWarning(Dictionary<string, object> bundleContext)
		{
			this.Call("DoShowRunningApplicationsWarning", bundleContext);
		}

		public void DoUpdaterAfterCheckForUpdates(Dictionary<string, object> bundleContext)
		{
			this.Call("DoUpdaterAfterCheckForUpdates", bundleContext);
		}

		public void DoUpdaterBeforeCheckForUpdates(Dictionary<string, object> bundleContext)
		{
			this.Call("DoUpdaterBeforeCheckForUpdates", bundleContext);
		}

		/// <summary>
		/// Passes no arguments, so only a parameterless method of this name can be found.
		/// </summary>
		public void DoUpdaterInstallationCancelled()
		{
			this.Call("DoUpdaterInstallationCancelled");
		}

		public void DoUpdaterNotifyIconClick(Dictionary<string, object> bundleContext)
		{
			this.Call("DoUpdaterNotifyIconClick", bundleContext);
		}

		public void DoUpdaterReceiveDataFromHost(Dictionary<string, object> bundleContext)
		{
			this.Call("DoUpdaterReceiveDataFromHost", bundleContext);
		}

		public void DoUpdaterUIBeforeShow(Dictionary<string, object> bundleContext)
		{
			this.Call("DoUpdaterUIBeforeShow", bundleContext);
		}

		public void DoUpdaterUICreate(Dictionary<string, object> bundleContext)
		{
			this.Call("DoUpdaterUICreate", bundleContext);
		}

		public void DoUpdaterUIStateChanged(Dictionary<string, object> bundleContext)
		{
			this.Call("DoUpdaterUIStateChanged", bundleContext);
		}

		public void Dispose()
		{
			// The reference is cleared before the object's Dispose runs, so the wrapper stays
			// inert even if that call throws, and a second Dispose does nothing.
			IDisposable disposable = this.bundleHost as IDisposable;
			this.bundleHost = null;
			if (disposable != null)
				disposable.Dispose();
		}
	}
}
