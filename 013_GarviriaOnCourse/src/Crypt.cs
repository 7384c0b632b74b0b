using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Garviria.OnCourse
{
	/// <summary>
	/// Summary description for Crypt.
	/// </summary>
	public class Crypt
	{
		public static byte[] Encrypt( string keyContainerName, string data )
		{
			if ( data.Length == 0 )
			{
				return new byte[0];
			}
			else
			{
				CspParameters cspParams = new CspParameters();
				cspParams.KeyContainerName = keyContainerName;

				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider( cspParams );
				rsa.PersistKeyInCsp = true;

				byte[] dataToEncrypt = Encoding.Unicode.GetBytes( data );

				byte[] encryptedData = rsa.Encrypt( dataToEncrypt, true );

				rsa.Clear();

				return encryptedData;
			}
		}
	

		public static string Decrypt( string keyContainerName, byte[] encrypted )
		{
			if ( encrypted.Length == 0 )
			{
				return string.Empty;
			}

			CspParameters cspParams = new CspParameters();
			cspParams.KeyContainerName = keyContainerName;

			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider( cspParams );
			rsa.PersistKeyInCsp = true;

			byte[] decrypted = rsa.Decrypt( encrypted, true );

			rsa.Clear();

			return Encoding.Unicode.GetString( decrypted );
		}

		// this constant string is used as a "salt" value for the PasswordDeriveBytes function calls.
		static string sSaltValue = "SALT_PLACEHOLDER";
		static string sHashAlgorithm = "SHA1";
		static int sPasswordIterations = 2;
		static string sInitVector = "IV_PLACEHOLDER16"; 
		static int sKeySize = 256; 
		  
		public static string EncryptAES( string plainText, string passPhrase )
		{
			return EncryptAES( plainText, passPhrase, sSaltValue, sHashAlgorithm, sPasswordIterations, sInitVector, sKeySize );
		}

		public static string EncryptAES( string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize )
		{
			 // convert strings into byte arrays  
			 // Let us assume that strings only contain ASCII codes.  
			 // If strings include Unicode characters, use Unicode, UTF7,  
			 // or UTF8 encoding.   
			 byte[] initVectorBytes = Encoding.UTF8.GetBytes( initVector ); 
			 byte[] saltValueBytes = Encoding.UTF8.GetBytes( saltValue );  
			 byte[] plainTextBytes = Encoding.UTF8.GetBytes( plainText ); 
  
			 PasswordDeriveBytes password = new PasswordDeriveBytes( passPhrase, 
				 saltValueBytes, hashAlgorithm, passwordIterations ); 

			 // First, we must create a password, from which the key will be derived.  
			 // This password will be generated from the specified passphrase and  
			 // salt value. The password will be created using the specified hash  
			 // algorithm. Password creation can be done in several iterations.  
 
			 // Use the password to generate pseudo-random bytes for the encryption 
			 // key. Specify the size of the key in bytes (instead of bits). 
			 byte[] keyBytes = password.GetBytes( keySize / 8 ); 
  
			 // Create uninitialized Rijndael encryption object.  
			 RijndaelManaged symmetricKey = new RijndaelManaged(); 
  
			 // It is reasonable to set encryption mode to Cipher Block Chaining 
			 // (CBC). Use default options for other symmetric key parameters. 
			 symmetricKey.Mode = CipherMode.CBC; 
      
			 // Generate encryptor from the existing key bytes and initialization  
			 // vector. Key size will be defined based on the number of the key   
			 // bytes.  
			 ICryptoTransform encryptor = symmetricKey.CreateEncryptor( keyBytes, initVectorBytes ); 
   
			 // Define memory stream which will be used to hold encrypted data.  
			 MemoryStream memoryStream = new MemoryStream(); 
          
			 // Define cryptographic stream (always use Write mode for encryption). 
			 CryptoStream cryptoStream = new CryptoStream( memoryStream, encryptor, CryptoStreamMode.Write ); 

			 // Start encrypting. 
			 cryptoStream.Write( plainTextBytes, 0, plainTextBytes.Length ); 

			 // Finish encrypting. 
			 cryptoStream.FlushFinalBlock(); 

			 // Convert our encrypted data from a memory stream into a byte array. 
			 byte[] cipherTextBytes = memoryStream.ToArray(); 
 
			 // Close both streams. 
			 memoryStream.Close(); 
			 cryptoStream.Close(); 

			 // Convert encrypted data into a base64-encoded string. 
			 string cipherText = Convert.ToBase64String( cipherTextBytes ); 
			  
			 // Return encrypted string. 
			 return cipherText; 
		} 
    
		public static string DecryptAES( string cipherText, string passPhrase )
		{
			return DecryptAES( cipherText, passPhrase, sSaltValue, sHashAlgorithm, sPasswordIterations, sInitVector, sKeySize );
		}

		// pass the Base64-encoded AES-encrypted string in cipherText, and then pass in the password 
		// that was used for the encryption and this function will return the clear-text string. 
		public static string DecryptAES( string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize )
		{
			 // Convert strings defining encryption key characteristics into byte 
			 // arrays. Let us assume that strings only contain ASCII codes. 
			 // If strings include Unicode characters, use Unicode, UTF7, or UTF8  
			 // encoding. 
 			 byte[] initVectorBytes = Encoding.UTF8.GetBytes( initVector ); 
			 byte[] saltValueBytes = Encoding.UTF8.GetBytes( saltValue ); 
  
			 // Convert our ciphertext into a byte array. 
			 byte[] cipherTextBytes = Convert.FromBase64String( cipherText ); 
 
			 // First, we must create a password, from which the key will be  
			 // derived. This password will be generated from the specified  
			 // passphrase and salt value. The password will be created using 
			 // the specified hash algorithm. Password creation can be done in 
			 // several iterations. 
			 PasswordDeriveBytes password = new PasswordDeriveBytes( passPhrase, 
				 saltValueBytes, hashAlgorithm, passwordIterations ); 
 
			 // Use the password to generate pseudo-random bytes for the encryption 
			 // key. Specify the size of the key in bytes (instead of bits). 
			 byte[] keyBytes = password.GetBytes( keySize / 8 ); 
 
			 // Create uninitialized Rijndael encryption object. 
			 RijndaelManaged symmetricKey = new RijndaelManaged(); 
 
			 // It is reasonable to set encryption mode to Cipher Block Chaining  
			 // (CBC). Use default options for other symmetric key parameters. 
			 symmetricKey.Mode = CipherMode.CBC; 
      
			 // Generate decryptor from the existing key bytes and initialization  
			 // vector. Key size will be defined based on the number of the key  
			 // bytes. 
			 ICryptoTransform decryptor = symmetricKey.CreateDecryptor( keyBytes, initVectorBytes ); 
   
			 // Define memory stream which will be used to hold encrypted data. 
			 MemoryStream memoryStream = new MemoryStream( cipherTextBytes ); 
          
			 // Define cryptographic stream (always use Read mode for decryption). 
			 CryptoStream cryptoStream = new CryptoStream( memoryStream, decryptor, CryptoStreamMode.Read ); 

			 // Since at this point we don't know what the size of decrypted data 
			 // will be, allocate the buffer long enough to hold ciphertext; 
			 // plaintext is never longer than ciphertext. 
			 byte[] plainTextBytes = new byte[ cipherTextBytes.Length ];
  
			 // Start decrypting. 
			 int decryptedByteCount = 0;
			 int bytesRead;
			 while ( ( bytesRead = cryptoStream.Read( plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount ) ) > 0 )
			 {
				 decryptedByteCount += bytesRead;
			 }
 
			 // Close both streams. 
			 memoryStream.Close(); 
			 cryptoStream.Close(); 

			 // Convert decrypted data into a string.  
			 // Let us assume that the original plaintext string was UTF8-encoded. 
			 string plainText = Encoding.UTF8.GetString( plainTextBytes, 0, decryptedByteCount ); 
  
			 // Return decrypted string.    
			 return plainText; 
		} 
	}
}
