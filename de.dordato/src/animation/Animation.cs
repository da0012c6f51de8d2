using System;
using System.Drawing;
using System.IO;

namespace de.dordato.animation
{
	/// <summary>
	/// A graphic that an AnimatedImage draws over its base image. An animation is stored as text
	/// (one PM value per animation): the first line names the concrete type, the rest is the
	/// type's own data.
	/// </summary>
	public abstract class Animation
	{
		/// <summary>
		/// Creates the animation whose text Serialize wrote. The type named in the first line is
		/// looked up in every loaded assembly and created through its parameterless constructor;
		/// it then reads the rest of the text.
		/// </summary>
		public static Animation CreateInstance(TextReader reader)
		{
			string sTypeName = reader.ReadLine();
			if (sTypeName == null || sTypeName.Trim() == "")
			{
				throw new ApplicationException("Animation data does not name an animation type.");
			}
			sTypeName = sTypeName.Trim();
			Type type = Type.GetType(sTypeName, false);
			if (type == null)
			{
				foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = assembly.GetType(sTypeName, false);
					if (type != null)
					{
						break;
					}
				}
			}
			if (type == null || type.IsAbstract || !typeof(Animation).IsAssignableFrom(type))
			{
				throw new ApplicationException("Unknown animation type '" + sTypeName + "'.");
			}
			Animation animation = (Animation)Activator.CreateInstance(type, true);
			animation.DeserializeData(reader);
			return animation;
		}

		/// <summary>
		/// Writes the type name line, then the data of the concrete type.
		/// </summary>
		public void Serialize(TextWriter writer)
		{
			writer.WriteLine(GetType().FullName);
			SerializeData(writer);
		}

		/// <summary>
		/// Writes the data of the concrete type (read back by DeserializeData).
		/// </summary>
		protected abstract void SerializeData(TextWriter writer);

		/// <summary>
		/// Reads what SerializeData wrote.
		/// </summary>
		protected abstract void DeserializeData(TextReader reader);

		/// <summary>
		/// Draws the animation into the view of an AnimatedImage.
		/// </summary>
		/// <param name="baseImage">The base image (may be null).</param>
		/// <param name="matrixViewToClient">Maps view (base image) coordinates to client pixels.</param>
		/// <param name="matrixClientToView">The inverse mapping.</param>
		/// <param name="graphics">Graphics of the client-sized bitmap.</param>
		/// <param name="bitmap">The client-sized bitmap being drawn.</param>
		public abstract void Draw(Image baseImage, System.Drawing.Drawing2D.Matrix matrixViewToClient, System.Drawing.Drawing2D.Matrix matrixClientToView, Graphics graphics, Bitmap bitmap);
	}
}
