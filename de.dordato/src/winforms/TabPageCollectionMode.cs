/*
 * Enum with three modes: all, none, or only selected items.
 */
namespace de.dordato.winforms
{
    public enum TabPageCollectionMode
	{
        All,
        None,
        Selected,
	}
}
