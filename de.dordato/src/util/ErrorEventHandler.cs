/*
 * Signature for handlers of ErrorHandling's ErrorRaised event.
 */
namespace de.dordato.util
{
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
