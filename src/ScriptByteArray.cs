using System;
using System.Text;

namespace ZenvoLia
{
	/// <summary>
	/// Represents an array of bytes.
	/// </summary>
	[Serializable]
	[ScriptObjectClass( "ByteArray", "Represents an array of bytes." )]
	public class ScriptByteArray : ScriptMarshalByRefObject, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// The byte array.
		/// </summary>
		private byte[] _data;

		/// <summary>
		/// The MD5 hash for the data.
		/// </summary>
		private string _hash;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptByteArray"/> class.
		/// </summary>
		/// <param name="length">The length.</param>
		[ScriptObjectConstructor( "ScriptByteArray", "Initializes a new instance of the ByteArray class." )]
		public ScriptByteArray( ScriptNumber length )
		{
			_data = new byte[(int)length];
			// Hashes the new zero-filled buffer through the byte[] constructor, so a zero length
			// gives an empty hash string, not an MD5 value.
			_hash = new ScriptByteArray( _data ).PrimitiveDataHash;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptByteArray"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		public ScriptByteArray( byte[] data )
		{
			if ( data == null )
				data = new byte[0];

			if ( data != null && data.Length > 0 )
			{
				using ( System.Security.Cryptography.HashAlgorithm md5 = System.Security.Cryptography.HashAlgorithm.Create( "MD5" ) )
				{
					byte[] hash = md5.ComputeHash( data );
					// Produces uppercase hex pairs joined by hyphens, e.g. "0A-FF-…", which is 47
					// characters for a 16-byte MD5.
					_hash = BitConverter.ToString( hash );
				}
			}
			else
			{
				_hash = "";
			}
			// Stores the caller's array itself rather than a copy, so later writes by the caller
			// show through this object.
			_data = data;
		}
		
		/// <summary>
		/// Gets the primitive bytes.
		/// </summary>
		/// <value>The primitive bytes.</value>
		public byte[] PrimitiveBytes
		{
			// The hash is recomputed only by Length and SetValue; writes made directly to this
			// array leave PrimitiveDataHash as it was.
			get{ return _data; }
		}
		
		/// <summary>
		/// Gets the primitive data hash.
		/// </summary>
		/// <value>The primitive data hash.</value>
		public string PrimitiveDataHash
		{
			get{ return _hash; }
		}
		
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return "{Data Length=" + _data.Length + " bytes}";
		}
		
		/// <summary>
		/// Gets or sets the length of the byte array.
		/// </summary>
		/// <value>The length.</value>
		[ScriptObjectProperty( "Length", "Gets or sets the length of the byte array." )]
		public ScriptNumber Length
		{
			get { return new ScriptNumber( (double)_data.Length ); }
			set
			{
				if ( (int)value < 0 )
					throw new ArgumentOutOfRangeException( "length", "The value must be greater than zero." );
					
				// Growing pads with zeros and shrinking keeps the leading bytes; e.g. going from 4
				// to 6 keeps all 4 bytes and adds 2 zero bytes.
				byte[] copy = new byte[(int)value];
				Array.Copy( _data, copy, Math.Min( (int)value, _data.Length ) );
				_data = copy;
				_hash = new ScriptByteArray( _data ).PrimitiveDataHash;
			}
		}
		
		/// <summary>
		/// Gets the MD5 hash of the byte array.
		/// </summary>
		/// <value>The hash.</value>
		[ScriptObjectProperty( "Hash", "Gets the MD5 hash of the byte array." )]
		public ScriptString Hash
		{
			get{ return new ScriptString( _hash ); }
		}
		
		/// <summary>
		/// Gets the value at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The value.</returns>
		[ScriptObjectMethodParameter( "Index", "The index." )]
		[ScriptObjectMethod( "Get Value", "Gets the value at the specified index." )]
		public ScriptNumber GetValue( ScriptNumber index )
		{
			return new ScriptNumber( (double)(byte)_data.GetValue( (int)index ) );
		}
		
		/// <summary>
		/// Sets the value at the specified index.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="index">The index.</param>
		[ScriptObjectMethod( "Set Value", "Sets the value at the specified index." )]
		[ScriptObjectMethodParameter( "Value", "The value." )]
		[ScriptObjectMethodParameter( "Index", "The index." )]
		public void SetValue( ScriptNumber value, ScriptNumber index )
		{
			// Checked before the byte cast so that, e.g., 256 is rejected rather than stored as 0.
			if ( (int)value < 0 || (int)value > byte.MaxValue )
				throw new ArgumentOutOfRangeException( "value", "The value must be from 0 to 255." );
				
			// The index is checked only by Array.SetValue, which throws when it is out of range.
			_data.SetValue( (byte)(int)value, (int)index );
			_hash = new ScriptByteArray( _data ).PrimitiveDataHash;
		}
		
		/// <summary>
		/// Returns the primitive object for this script object.
		/// </summary>
		public override object ToPrimitiveObject()
		{
			return _data;
		}
		
		/// <summary>
		/// Performs an implicit conversion from <see cref="ScriptByteArray"/> to a byte array.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The result of the conversion.</returns>
		public static implicit operator byte[]( ScriptByteArray value )
		{
			return value.PrimitiveBytes;
		}
		
		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			byte[] data = new byte[ _data.Length ];
			// Copies the buffer so the clone and the original never share storage; the constructor
			// recomputes the hash.
			System.Buffer.BlockCopy( _data, 0, data, 0, _data.Length );
			return new ScriptByteArray( data );
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptByteArray"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected ScriptByteArray( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			if ( info == null )
				throw new ArgumentNullException( "info" );

			// The keys "d" and "h" must match GetObjectData; the hash is restored as saved, not
			// recomputed.
			_data = (byte[])info.GetValue( "d", typeof( byte[] ) );
			_hash = info.GetString( "h" );
		}
		
		public void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			info.AddValue( "d", _data, typeof( byte[] ) );
			info.AddValue( "h", _hash );
		}
	}
}
