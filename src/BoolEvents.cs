using System;
using System.Runtime.InteropServices;

namespace EldaBex
{
	/// <summary>
	/// Event arguments carrying a single boolean state.
	/// </summary>
	[ComVisible(false)]
	public class BoolEvents : EventArgs
	{
		/// <summary>
		/// Class BoolEvents is event arguments
		/// </summary>
		/// <param name="stav">Boolean value</param>
		public BoolEvents(bool stav)
		{
			this.Stav = stav;
		}

		public bool Stav { get; }
	}
}
