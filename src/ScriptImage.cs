/*
 * Holds an image as an encoded byte array together with its pixel size and an MD5 hash of those
 * bytes. The script constructors either draw a blank bitmap or load a file, then re-encode the
 * result as PNG. Host code may supply raw bytes, which are kept as given, or a
 * System.Drawing.Image, which is encoded as PNG. All three fields are set at construction, and
 * serialization writes each under its own key.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;

namespace ZenvoLia
{
    [Serializable]
	[ScriptObjectClass("Image", "Represents an Image.")]
	public class ScriptImage : ScriptMarshalByRefObject, ISerializable
	{
		/// <summary>
		/// The encoded bytes returned by PrimitiveBytes, ToPrimitiveObject and the byte[]
		/// conversion. The hash and size describe these bytes.
		/// </summary>
		private byte[] _imageFileBytes;
		/// <summary>
		/// BitConverter.ToString formats the 16-byte digest as uppercase hex pairs joined by
		/// hyphens, 47 characters in all.
		/// </summary>
		private string _hash;
		private Size _size;

        [ScriptObjectConstructorParameter("Height", "A number.")]
		[ScriptObjectConstructor("Image", "Initializes a new instance of the Image class of the specified size.")]
        [ScriptObjectConstructorParameter("Width", "A number.")]
        public ScriptImage(ScriptNumber width, ScriptNumber height)
		{
			// Bitmap throws ArgumentException when either dimension is zero or negative.
			using (var bmp = new System.Drawing.Bitmap((int)width, (int)height))
			{
				using (var ms = new MemoryStream())
				{
					bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					_imageFileBytes = ms.ToArray();
					_size = bmp.Size;
				}
			}
			// The hash covers the PNG bytes, so it depends on the encoding and not only on the
			// pixels.
			_hash = BitConverter.ToString(HashAlgorithm.Create("MD5").ComputeHash(_imageFileBytes));
		}

        [ScriptObjectConstructorParameter("FilePath", "The path to the image file.")]
		[ScriptObjectConstructor("Image", "Initializes a new instance of the Image class from the specified file.")]
		public ScriptImage(ScriptString filePath)
		{
			// The file is decoded and then re-encoded, so a JPEG file, for example, is stored and
			// hashed as PNG bytes.
			using (var bmp = new System.Drawing.Bitmap(filePath))
			{
				using (var ms = new MemoryStream())
				{
					bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					_imageFileBytes = ms.ToArray();
					_size = bmp.Size;
				}
			}
			_hash = BitConverter.ToString(HashAlgorithm.Create("MD5").ComputeHash(_imageFileBytes));
		}

		public ScriptImage(byte[] imageFileBytes)
		{
			if (imageFileBytes == null)
				throw new ArgumentNullException("imageFileBytes");

			var hashAlgorithm = HashAlgorithm.Create("MD5");
			var hashData = hashAlgorithm.ComputeHash(imageFileBytes);
			_hash = BitConverter.ToString(hashData);

			// Decoding here only reads the size. Data that is not a valid image makes
			// Image.FromStream throw ArgumentException.
			using (var ms = new MemoryStream(imageFileBytes))
			{
				using (var img = System.Drawing.Image.FromStream(ms))
					_size = img.Size;
			}

			// The caller's array itself is stored. Later changes to it alter the stored image
			// without updating the hash or size.
			_imageFileBytes = imageFileBytes;
		}

		public ScriptImage(System.Drawing.Image img)
		{
			if (img == null)
				throw new ArgumentNullException("img");

			using (var ms = new MemoryStream())
			{
				img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				_imageFileBytes = ms.ToArray();
			}

			var hashAlgorithm = HashAlgorithm.Create("MD5");
			var hashData = hashAlgorithm.ComputeHash(_imageFileBytes);
			_hash = BitConverter.ToString(hashData);

			_size = img.Size;
		}

		public byte[] PrimitiveBytes
		{
			get { return _imageFileBytes; }
		}

		public string PrimitiveDataHash
		{
			get { return _hash; }
		}

		public override string ToString()
		{
			// Example: a 100 by 50 image stored in 1234 bytes gives "{100 x 50, 1234 bytes}".
			return "{" + _size.Width + " x " + _size.Height + ", " + _imageFileBytes.Length + " bytes}";
		}
        
		[ScriptObjectProperty("Width", "Gets the image width.")]
		public ScriptNumber Width
		{
			get { return new ScriptNumber(_size.Width); }
		}

		[ScriptObjectProperty("Height", "Gets the image height.")]
		public ScriptNumber Height
		{
			get { return new ScriptNumber(_size.Height); }
		}

		[ScriptObjectProperty("Length", "Gets the length of the byte array representation of the image..")]
		public ScriptNumber Length
		{
			get { return new ScriptNumber(_imageFileBytes.Length); }
		}

		[ScriptObjectProperty("Hash", "Gets the MD5 hash of the byte array.")]
		public ScriptString Hash
		{
			get { return new ScriptString(_hash); }
		}

		public override object ToPrimitiveObject()
		{
			return _imageFileBytes;
		}

		public static implicit operator byte[](ScriptImage value)
		{
			return value.PrimitiveBytes;
		}

		protected ScriptImage(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// Reads the three values that GetObjectData saved under the matching keys "d", "h" and
			// "s".
			_imageFileBytes = (byte[])info.GetValue("d", typeof(byte[]));
			_hash = info.GetString("h");
			_size = (Size)info.GetValue("s", typeof(Size));
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("d", _imageFileBytes, typeof(byte[]));
			info.AddValue("h", _hash);
			info.AddValue("s", _size);
		}
	}
}
