/*
 * Holds an overridable Name and a Dispose pattern whose only effect is a flag that makes repeated
 * calls return early.
 */
using System;

namespace CyteNix.Data
{
	public class BaseViewModel : IDisposable
	{
		#region IDisposable Support
		private bool isDisposed = false;

		public virtual string Name { get => name; set => name = value; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (isDisposed) { return; }

			isDisposed = true;
		}

		string name;
		#endregion
	}
}
