/*
 * Declares COM-visible delegate types for a page-size change and for four parameterless button
 * clicks. Each delegate carries a fixed GUID attribute, so its COM identity does not depend on the
 * build.
 */
using System.Runtime.InteropServices;

namespace EldaBex
{
    /// <summary>
    /// Passes the new page size as a double; the other delegates carry no data.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("B9EC35A6-B03B-4901-8BB1-F2E4816D1289")]
    public delegate void EventChangePageSize(double size);

    [ComVisible(true)]
    [GuidAttribute("03939CA6-ACB7-4BF3-A35E-E0FB6B0F80DC")]
    public delegate void EventPrevClickButton();

    [ComVisible(true)]
    [GuidAttribute("4D139738-08B3-4919-BF3D-8D7078DD0B28")]
    public delegate void EventBackClickButton();

    [ComVisible(true)]
    [GuidAttribute("C74EA55B-1683-49F1-8505-E1E37B7A2E30")]
    public delegate void EventRefreshClickButton();

    [ComVisible(true)]
    [GuidAttribute("C01E508D-418D-4AEB-9A0B-E089A050DA6A")]
    public delegate void EventHomeClickButton();
}
