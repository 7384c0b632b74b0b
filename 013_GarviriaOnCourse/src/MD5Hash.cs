/*
 * Md5Hash holds a 128-bit MD5 digest as four 32-bit integers and converts it to and from
 * 32-character hex text, 16-byte arrays and Guids. Equality and ordering compare the four parts in
 * turn, and the ordering is also offered through a shared IComparer. The static helpers pick a
 * hashing route by runtime type. Strings, primitive arrays and streams are hashed directly with
 * the framework's MD5 provider, and other hashable arrays are hashed element by element into an
 * Md5HashStream. HashUrl first normalizes a URL, then hashes the lowercased text.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace Garviria.OnCourse
{
	/// <summary>
	/// Summary description for MD5Hash.
	/// </summary>
	[Serializable]
	public struct Md5Hash : IComparable
	{
		/// <summary>
		/// The four parts a, b, c and d together hold the 128 bits, in the order the constructors
		/// copy them from 16 bytes.
		/// </summary>
		private int a;
		private int b;
		private int c;
		private int d;
		public int A { get { return a; } }
		public int B { get { return b; } }
		public int C { get { return c; } }
		public int D { get { return d; } }

		/// <summary>
		/// Get a stringized representation of the MD5 hash.
		/// </summary>
		/// <returns>string rep</returns>
		public override string ToString()
		{
			// Each part is written as exactly eight uppercase hex digits, so the text is always 32
			// characters long; a part of -1 becomes FFFFFFFF.
			return string.Format(CultureInfo.InvariantCulture, "{0:X8}{1:X8}{2:X8}{3:X8}", a, b, c, d);
		}

		/// <summary>
		/// Construct a Hash object from the stringized version.
		/// </summary>
		/// <param name="text">stringized hash</param>
		/// <returns>Md5Hash object</returns>
		public static Md5Hash Parse(string text)
		{
			// Only the length is checked here; a character that is not hex makes int.Parse throw a
			// FormatException.
			if (text.Length != 32)
				throw new ArgumentException("Invalid format for stringized MD5 hash.", "text");

			Md5Hash hash;
			// HexNumber parsing reads eight digits as a two's-complement Int32, so FFFFFFFF
			// becomes -1 and text from ToString parses back to the same value.
			hash.a = int.Parse(text.Substring( 0,  8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			hash.b = int.Parse(text.Substring( 8,  8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			hash.c = int.Parse(text.Substring(16,  8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			hash.d = int.Parse(text.Substring(24,  8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return hash;
		}

		/// <summary>
		/// The "zero" or "empty" value for the hash value.
		/// </summary>
		public static Md5Hash Empty { get { return cBlank; } }

		/// <summary>
		/// Equality
		/// </summary>
		/// <param name="obj">to compare</param>
		/// <returns>true if equal, false otherwise</returns>
		public override bool Equals(object obj)
		{
			// Boxed values of any other type, including null, are never equal to a hash.
			if (!(obj is Md5Hash))
				return false;
			Md5Hash hash = (Md5Hash)obj;
			return hash.a == a && hash.b == b && hash.c == c && hash.d == d;
		}

		/// <summary>
		/// Equality
		/// </summary>
		/// <param name="a">left</param>
		/// <param name="b">right</param>
		/// <returns>true if equal, false otherwise</returns>
		public static bool operator == (Md5Hash a, Md5Hash b)
		{
			return a.a == b.a && a.b == b.b && a.c == b.c && a.d == b.d;
		}

		/// <summary>
		/// Inequality
		/// </summary>
		/// <param name="a">left</param>
		/// <param name="b">right</param>
		/// <returns>true if unequal, false otherwise</returns>
		public static bool operator != (Md5Hash a, Md5Hash b)
		{
			return a.a != b.a || a.b != b.b || a.c != b.c || a.d != b.d;
		}

		/// <summary>
		/// Hash Code
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			// The MD5 hash is 128 bits. Although the regular Object.GetHashCode()
			// methods are 32 bits, we can convert these by XOR'ing down the 128 bits
			// into 32 bits.
			return a ^ b ^ c ^ d;
		}

		// Hash comparer
		private class Md5HashComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				// A hash orders against a non-hash the way CompareTo does, returning -1. When only
				// y is a hash the result is also -1, and two non-hashes compare as equal.
				if (x is Md5Hash) {
					return ((Md5Hash)x).CompareTo(y);
				} else if (y is Md5Hash) {
					return -1;
				} else {
					return 0;
				}
			}
		}

		/// <summary>
		/// Empty returns this value, whose four parts are all zero. HashUrl returns it for null or
		/// empty input.
		/// </summary>
		private	static readonly	Md5Hash	cBlank = new Md5Hash(0, 0, 0, 0);
		private static readonly Md5HashComparer sComparer = new Md5HashComparer();

		/// <summary>
		/// Callers must pass exactly 16 bytes. The bytes are copied into four ints in the machine's
		/// byte order, so on a little-endian machine the bytes 01 00 00 00 give a part of 1.
		/// </summary>
		private void Construct(byte[] byteHash)
		{
			Debug.Assert(byteHash.Length == 16);

			// Convert the 128 bit int to 4 32 bit ints
			int[] ia = new int[4];
			Buffer.BlockCopy(byteHash, 0, ia, 0, 16);

			a = ia[0];
			b = ia[1];
			c = ia[2];
			d = ia[3];
		}

		public Md5Hash(int aValue, int bValue, int cValue, int dValue)
		{
			a = aValue;
			b = bValue;
			c = cValue;
			d = dValue;
		}

		public Md5Hash(byte[] data)
		{
			// Shorter or longer input is rejected before Construct copies a fixed 16 bytes.
			if (data.Length != 16) {
				throw new ArgumentException("Invalid MD5 Hash Data", "data");
			}

			// A struct constructor must assign every field before it can call an instance method,
			// so the parts are zeroed before Construct overwrites them.
			a = b = c = d = 0;

			Construct(data);
		}

		public Md5Hash(Guid guid)
		{
			a = b = c = d = 0;

			// Guid.ToByteArray always yields 16 bytes, and ToGuid rebuilds the same Guid from
			// ToByteArray, so the two conversions round-trip.
			Construct(guid.ToByteArray());
		}

		/// <summary>
		/// Returns a byte array containing the 16 computed (32-bit) bytes
		/// of the MD5 hash.
		/// </summary>
		public byte[] ToByteArray()
		{
			int[] x = new int[4];
			x[0] = a;
			x[1] = b;
			x[2] = c;
			x[3] = d;

			byte[] bytes = new byte[16];
			// The byte layout is the reverse of Construct, so new Md5Hash(h.ToByteArray()) equals
			// h.
			Buffer.BlockCopy(x, 0, bytes, 0, 16);

			return bytes;
		}

		/// <summary>
		/// Returns the GUID corresponding to this MD5 Hash.
		/// </summary>
		public Guid ToGuid()
		{
			return new Guid(ToByteArray());
		}

		/// <summary>
		/// Compare
		/// </summary>
		/// <param name="obj">to compare with</param>
		/// <returns>-1, 0, 1 as per IComparable contract</returns>
		public int CompareTo(object obj)
		{
			// A non-hash argument sorts as larger than this hash, with the result -1.
			if (!(obj is Md5Hash))
				return -1;

			Md5Hash other = (Md5Hash) obj;
			// The parts are compared as signed ints, from a through d, so a hash whose part a is
			// negative sorts before one whose part a is positive.
			int res = a.CompareTo(other.a);

			if (res != 0)
				return res;

			res = b.CompareTo(other.b);

			if (res != 0)
				return res;

			res = c.CompareTo(other.c);

			if (res != 0)
				return res;

			res = d.CompareTo(other.d);

			return res;
		}

		/// <summary>
		/// Determines if one MD5 hash is greater than another.
		/// </summary>
		/// <param name="h1">a first hash</param>
		/// <param name="h2">a second hash</param>
		/// <returns>true if h1 is greater than h2</returns>
		/// <exception cref="ArgumentNullException">if h1 or h2 is null</exception>
		public static bool operator > (Md5Hash h1, Md5Hash h2)
		{
			if (h1 == null)
				throw new ArgumentNullException("h1");
			if (h2 == null)
				throw new ArgumentNullException("h2");

			return h1.CompareTo(h2) > 0;
		}

		/// <summary>
		/// Determines if one MD5 hash is less than another.
		/// </summary>
		/// <param name="h1">a first hash</param>
		/// <param name="h2">a second hash</param>
		/// <returns>true if h1 is less than h2</returns>
		/// <exception cref="ArgumentNullException">if h1 or h2 is null</exception>
		public static bool operator < (Md5Hash h1, Md5Hash h2)
		{
			if (h1 == null)
				throw new ArgumentNullException("h1");
			if (h2 == null)
				throw new ArgumentNullException("h2");

			return h1.CompareTo(h2) < 0;
		}

		/// <summary>
		/// Get a comparer
		/// </summary>
		public static IComparer Comparer	{	get {	return sComparer;	}	}

		/// <summary>
		/// Returns an Md5Hash reconstructed from a set of
		/// persisted bytes.
		/// </summary>
		public static Md5Hash CreateFromPersistedBytes(byte[] persistedBytes)
		{
			return new Md5Hash(persistedBytes);
		}

		public static bool CanHashType(Type type)
		{
			// A type can be hashed if it is Md5Hash, string or a Stream. An array can be hashed if
			// its element type is primitive or, checked recursively, hashable itself, so int[] and
			// string[][] qualify but object[] does not.
			if (typeof(Md5Hash).IsAssignableFrom(type)
					|| (type == typeof(string))
					|| typeof(System.IO.Stream).IsAssignableFrom(type)) {
				return true;
			} else if (type.IsArray) {
				Type elemType = type.GetElementType();
				return elemType.IsPrimitive || CanHashType(elemType);
			}

			return false;
		}

		/// <summary>
		/// Compute the XOR of two Md5 hashes
		/// </summary>
		public static Md5Hash operator ^ (Md5Hash hashX, Md5Hash hashY)
		{
			// The parts are XORed pairwise. XOR with Empty leaves a hash unchanged, and XOR of a
			// hash with itself gives Empty.
			return new Md5Hash(hashX.a ^ hashY.a, hashX.b ^ hashY.b, hashX.c ^ hashY.c, hashX.d ^ hashY.d);
		}

		/// <summary>
		/// Hash the specified object
		/// </summary>
		public static Md5Hash HashObject(object obj)
		{
			// The checks run in this order and each returns at once. Any other type ends in the
			// ArgumentException below.
			if (obj is Md5Hash)
				return (Md5Hash) obj;
			if (obj is string)
				return HashString((string)obj);
			if (obj is System.Array)
				return HashArray(obj as System.Array);
			if (obj is System.IO.Stream)
				return HashStream(obj as System.IO.Stream);

			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Md5Hash: Cannot hash objects of type '{0}'.", obj.GetType().FullName));
		}

		/// <summary>
		/// Hash an incoming stream
		/// </summary>
		public static Md5Hash HashStream(System.IO.Stream stream)
		{
			MD5 md5 = new MD5CryptoServiceProvider();

			// ComputeHash reads from the stream's current position through to its end.
			byte[] initialValue = md5.ComputeHash(stream);

			return new Md5Hash(initialValue);
		}

		/// <summary>
		/// Hash a URL
		/// </summary>
		public static Md5Hash HashUrl(string url)
		{
			if (url == null || url.Length == 0)
				return Empty;

			try
			{
				UriBuilder builder = new UriBuilder(url);

				string query = builder.Query;
				builder.Fragment = null;
				// The Query getter includes the leading '?' and the setter adds one, so the '?' is
				// stripped first to avoid a doubled '??'.
				builder.Query = (query == null || !query.StartsWith("?")) ? query : query.Substring(1);

				url = builder.Uri.AbsoluteUri;
			}
			catch
			{
			}

			// If UriBuilder rejects the text, the original string is hashed instead. Either way
			// the text is lowercased, so URLs that differ only in case hash the same.
			return HashObject(url.ToLower(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Compute the MD5 hash on a string
		/// </summary>
		private static Md5Hash HashString(string str)
		{
			char[] chars = str.ToCharArray();
			// The string is hashed as its raw UTF-16 code units, two bytes per char, so "ab"
			// yields four bytes and no encoding step is involved.
			int charBytes = chars.Length * 2;
			byte[] initialBytes = new byte[charBytes];
			Buffer.BlockCopy(chars, 0, initialBytes, 0, charBytes);
			chars = null;

			MD5 md5 = new MD5CryptoServiceProvider();

			byte[] initialValue = md5.ComputeHash(initialBytes);
			Debug.Assert(initialValue.Length == 16);

			return new Md5Hash(initialValue);
		}

		/// <summary>
		/// Compute the MD5 hash on an array
		/// </summary>
		private static Md5Hash HashArray(System.Array array)
		{
			Type elemType = array.GetType().GetElementType();

			// Arrays of primitive types can be handled by reinterpreting the
			// array as a straight memory buffer		
			if (elemType.IsPrimitive)
			{
				byte[] initialValue;

				// Special case arrays of bytes
				if (elemType == typeof(byte))
				{
					MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
					initialValue = md5.ComputeHash((byte[]) array);
				}
				else
				{
					// ByteLength counts the bytes of the whole array, so an int[3] gives 12 bytes,
					// copied in the machine's byte order.
					int bytecount = Buffer.ByteLength(array);
					byte[] initialBytes = new byte[bytecount];
					Buffer.BlockCopy(array, 0, initialBytes, 0, bytecount);
					MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
					initialValue = md5.ComputeHash(initialBytes);
				}

				return new Md5Hash(initialValue);
			}
			
			if (CanHashType(elemType))
			{
				Md5HashStream byteStream = new Md5HashStream();
				// The Unicode encoding means each string is written length-prefixed as UTF-16, so
				// the array {"ab","c"} hashes differently from {"a","bc"}.
				BinaryWriter writer = new BinaryWriter(byteStream, System.Text.Encoding.Unicode);

				IEnumerator enumerator = array.GetEnumerator();

				// Special case arrays of strings
				if (typeof(string) == elemType)
				{
					while (enumerator.MoveNext()) {
						writer.Write(enumerator.Current as string);
					}
				}
				else
				{
					while (enumerator.MoveNext()) {
						// Each element is hashed on its own by recursing through HashObject, and
						// its four parts are written in the same order as the fields, so nested
						// arrays and streams reduce to a fixed 16 bytes per element.
						Md5Hash subHash = HashObject(enumerator.Current);
						writer.Write(subHash.a);
						writer.Write(subHash.b);
						writer.Write(subHash.c);
						writer.Write(subHash.d);
					}
				}

				// The stream is closed before its Hash property is read.
				byteStream.Close();
				return byteStream.Hash;
			}

			throw new ArgumentException("Md5Hash: Can only hash arrays of hashable types.");

		}
	} // MD5Hash
} // Garviria.OnCourse
