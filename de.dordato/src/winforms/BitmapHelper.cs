using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;


namespace de.dordato.winforms
{
    /// <summary>
    /// Bitmap helper class message
    /// This class helps faster access to bitmap pixel
    /// </summary>
    public class BitmapHelper 
	{
        /// <summary>
        /// Pixel data structure for bitmap    
        /// </summary>
        public struct PixelData 
        {
            /// <summary>
            /// Blue color channel
            /// </summary>
            public byte blue;
            /// <summary>
            /// Green color channel
            /// </summary>
            public byte green;
            /// <summary>
            /// Red color channel
            /// </summary>
            public byte red;
            /// <summary>
            /// Alpha channel
            /// </summary>
            public byte alpha;
        }

        private Bitmap   Subject;
        private int		 SubjectWidth;
        private BitmapData bitmapData = null;
        /// <summary>
        /// Valid only between LockBitmap and UnlockBitmap. After Release it is null, and pixel
        /// access then dereferences null.
        /// </summary>
        private unsafe Byte* pBase = null;
				
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="SubjectBitmap">Bitmap to use</param>
		public unsafe BitmapHelper(Bitmap SubjectBitmap)
		{
			this.Subject = SubjectBitmap;

			try 
			{
				// The bitmap stays locked from here until Release is called.
				LockBitmap();				
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Release bitmap resource
		/// Make sure to call this function before exiting bitmap process
		/// otherwise you will suffer from critical error
		/// </summary>
		public void Release()
		{
			try 
			{	
				UnlockBitmap();
			}
			catch (Exception ex) 
			{
				throw ex;
			}
		}

		public Bitmap Bitmap 
		{
			get {return Subject;}
		}
        /// <summary>
        /// Set Pixel at X,Y with specified color
        /// </summary>
        /// <param name="X">X Position</param>
        /// <param name="Y">Y Position</param>
        /// <param name="Colour">Colour to set</param>
        public unsafe void SetPixel(int X, int Y, Color Colour)
        {
            try 
			{
                PixelData* p = PixelAt(X, Y);
				p->alpha	= Colour.A;	p->red	= Colour.R;	p->green = Colour.G;	p->blue = Colour.B;
			}
			catch (AccessViolationException avEx)
			{	throw avEx;		}				
			catch (Exception ex)
			{	throw ex;			}	
		}
        /// <summary>
        /// Get color of the pixel at X, Y
        /// </summary>
        /// <param name="X">X Position</param>
        /// <param name="Y">Y Position</param>
        /// <returns>Color</returns>
        public unsafe Color GetPixel(int X, int Y)
        {
            try
            {
                PixelData* p = PixelAt(X, Y);
				return Color.FromArgb( (int) p->alpha, (int) p->red, (int) p->green, (int) p->blue );
			}
			catch (AccessViolationException avEx)
			{	throw avEx;		}
			catch (Exception ex)
			{	throw ex;			}
		}
				
		private unsafe void LockBitmap()
        {
            GraphicsUnit units = GraphicsUnit.Pixel;                
            RectangleF boundsF = Subject.GetBounds(ref units);
            Rectangle bounds = new Rectangle((int)boundsF.X, (int)boundsF.Y, (int)boundsF.Width, (int)boundsF.Height);

            // Bytes per row are width times 4. Each pixel is 4 bytes, so the product is already a
            // multiple of 4. Example: width 10 gives 40 bytes.
            SubjectWidth = (int)boundsF.Width * sizeof(PixelData);
            if( SubjectWidth % 4 != 0 ) 
            {
                SubjectWidth = 4 * ( SubjectWidth / 4 + 1 );                    
            }

            // Locking as Format32bppArgb stores each pixel in memory as blue, green, red, alpha,
            // which matches the field order of PixelData.
            bitmapData = Subject.LockBits(bounds, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            pBase = (Byte*)bitmapData.Scan0.ToPointer();
		}
        
        private unsafe PixelData* PixelAt(int x, int y)
        {
            // Address is base + y * row bytes + x * 4, with no bounds check. Example: width 10,
            // x=3, y=2 gives 2*40 + 3*4 = 92.
            return (PixelData*) (this.pBase + y * this.SubjectWidth + x * sizeof(PixelData));
        }

        private unsafe void UnlockBitmap()
        {
            Subject.UnlockBits(bitmapData);
            bitmapData = null;
            pBase = null;
        }
        
        /// <summary>
        /// Translate Bitmap to Byte array.
        /// Use following structure:
        /// _______________________________________________
        /// |4byte<WIDTH>|4byte<HEIGHT>|....pixel data....|
        /// """""""""""""""""""""""""""""""""""""""""""""""
        /// 
        /// The pixel data consists of 1 color (4bytes int data) and 1 integer (4bytes int data).
        /// So the size of pixel data presents as following:
        /// WIDTH * HEIGHT * COMPRESSION-RATE(<= 1) * 8 
        /// 
        /// The algorithm assumes that neighbor pixel has higher color similarity.
        /// Depending on the bitmap this algorithm could be very inefficient.
        /// Use plain bitmapped based data for such type of bitmap.
        /// 
        /// </summary>
        /// <param name="bm">Bitmap to translate</param>
        /// <returns>translated Byte array</returns>
        public static byte[] BitmapToByteArray (Bitmap bm)
        {
            BitmapHelper helper = new BitmapHelper(bm);
            try 
            {
                List<byte> buff = new List<byte>();
                //translate width and height info
                buff.AddRange( BitConverter.GetBytes(bm.Width ));
                buff.AddRange( BitConverter.GetBytes(bm.Height));

                //translate pixel data
                int indexBase = 0;
                int index = 0;
                // The first run is seeded with pixel (0,0), so no empty record is written before
                // the first pixel.
                int c = helper.GetPixel(0,0).ToArgb();
                int c_prev = c;

                for (int y=0; y < bm.Height; y++)
                {
                    for (int x= 0 ; x < bm.Width; x++)
                    {
                        c = helper.GetPixel(x, y).ToArgb();
                        if( c == c_prev)
                        {                            
                        }
                        else // diffenent color encountered
                        {
                            // Closes the run of the previous colour. Each record is an Int32 count
                            // followed by an Int32 ARGB colour, 8 bytes in all.
                            int amount = index - indexBase;
                            buff.AddRange(BitConverter.GetBytes(amount));
                            buff.AddRange(BitConverter.GetBytes(c_prev));

                            c_prev = c;
                            indexBase = index;
                        }
                        index++;
                    }
                }
                //add leftover
                int lefter = index - indexBase;
                buff.AddRange(BitConverter.GetBytes(lefter));
                buff.AddRange(BitConverter.GetBytes(c));

                return buff.ToArray();
            }
            finally 
            {
                // Releases the lock taken in the constructor even when encoding throws.
                helper.Release() ;
            }
        }

        /// <summary>
        /// The reverse function of BimapToByteArray
        /// Recover bitmap from the array data
        /// </summary>
        /// <param name="baData">data buffer</param>
        /// <returns>Bitmap</returns>
        public static Bitmap BitmapFromByteArray(byte[] baData)
        {
            Bitmap bm = null;            
            // Fewer than 8 bytes cannot hold the width/height header.
            if (baData == null || baData.Length < 8) return null;            
            int width = BitConverter.ToInt32(baData, 0);
            int height= BitConverter.ToInt32(baData, 4);
            bm = new Bitmap(width, height);

            BitmapHelper bh = new BitmapHelper(bm);
            try
            {
                int pos = 8;
                int index = 0;
                // Computed as long so that width * height cannot overflow Int32.
                long pixelCount = (long)width * height;
                // Stops when a whole 8-byte record no longer fits or every pixel is set. Trailing
                // bytes are ignored, and pixels without data are not written.
                while (pos <= baData.Length - 8 && index < pixelCount)
                {
                    int amount = BitConverter.ToInt32(baData, pos);
                    int color = BitConverter.ToInt32(baData, pos + 4);
                    pos = pos + 8;

                    // A count larger than the pixels left is clipped. A zero or negative count
                    // writes nothing.
                    for (int i = 0; i < amount && index < pixelCount; i++)
                    {
                        // Pixels are filled row by row. Example: width 10, index 23 gives x=3,
                        // y=2.
                        bh.SetPixel(index % width, index / width, Color.FromArgb(color));
                        index++;
                    }
                }
            }
            finally { bh.Release(); }

            return bm;
        }
        /// <summary>
        /// Combination of BitmapToyteArray and ToBase64String
        /// </summary>
        public static string EncodeBitmapToString(Bitmap bm)
        {
            string strRet = Convert.ToBase64String(BitmapToByteArray(bm ));
            return strRet;
        }
        /// <summary>
        /// Combination of FromBase64String and BitmapFromByteArray
        /// </summary>
        public static Bitmap DecodeBitmapFromString(string sValues)
        {
            Bitmap bm = null;
            // A null or empty string returns null without decoding.
            if (sValues != null && sValues != "")
            {
                byte[] baResult = Convert.FromBase64String(sValues);
                bm = BitmapFromByteArray(baResult);
            }
            return bm;
        }
    }
}
