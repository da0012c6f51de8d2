namespace de.dordato.util
{
    public delegate void StringEventHandler(object sender, StringEventArgs e);
}
