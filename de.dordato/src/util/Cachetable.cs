/*
 * A Hashtable that caps its size by discarding every entry at once when a store finds it holding
 * MaxSize or more items (200 by default).
 */
namespace de.dordato.util
{
	/// <summary>
	/// Description of Cachetable.
	/// </summary>
	public class Cachetable : System.Collections.Hashtable
	{
		protected int _MaxSize;

		public Cachetable() : this(200)
		{
		}

		public Cachetable(int nMaxSize)
		{
			_MaxSize = nMaxSize;
		}

		public int MaxSize
		{
			get
			{
				return _MaxSize;
			}
			set
			{
				_MaxSize = value;
			}
		}

		public override object this[object objKey]
		{
			get
			{
				object objReturn = base[objKey];
				return objReturn;
			}
			set
			{
				// Runs even when the key already exists, so overwriting a key in a full table also
				// empties it.
				if (base.Count >= this._MaxSize)
				{
					base.Clear();
				}
				base[objKey] = value;
			}
		}

	}
}
