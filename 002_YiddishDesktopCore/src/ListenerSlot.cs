namespace YiddishDesktop.Core;

/// A swappable listener: Open goes to whichever listener is current.
public sealed class ListenerSlot(IListener first) : IListener
{
    /// <summary>
    /// Swapping Current affects only later Open calls; a session already opened keeps the listener
    /// that opened it.
    /// </summary>
    public IListener Current { get; set; } = first;
    public IListenSession Open() => Current.Open();
}
