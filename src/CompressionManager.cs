/*
 * Turns Base64 text that carries a BZip2 stream back into bytes or ASCII text. The byte overload
 * decompresses twice: the first pass only counts the output length, so the second pass can fill an
 * array of exactly that size. Both overloads log any exception; the byte overload then returns
 * null and the string overload returns an empty string.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using ICSharpCode.SharpZipLib.BZip2;

public class CompressionManager {

	public static byte[] Decrypt(byte[] buffer) {

		try 
		{
			string encoded = Encoding.ASCII.GetString(buffer);
			buffer = Convert.FromBase64String(encoded);
			int count = 0;

			using (MemoryStream stream = new MemoryStream(buffer))
			{
				using (BZip2InputStream unzipper = new BZip2InputStream(stream)) 
				{
					while (unzipper.ReadByte() != -1) 
					{
						count++;
					}
				}
			}

			using (MemoryStream stream = new MemoryStream(buffer))
			{
				using (BZip2InputStream unzipper = new BZip2InputStream(stream)) 
				{
					buffer = new byte[count];
					// A single Read may return fewer bytes than asked, so reading goes on until the
					// array is full or the stream ends.
					int read = 0, n;
					while (read < buffer.Length && (n = unzipper.Read(buffer, read, buffer.Length - read)) > 0) read += n;
				}
			}
			
			return buffer;
		} 
		catch (System.Exception e) 
		{
			UnityEngine.Debug.LogError(string.Format("Decrypt exception={0}", e));
			return null;
		}
	}
	
	public static string Decrypt(string encoded) {

		try 
		{
			// The string is Base64-decoded here and again inside the byte overload, so the input
			// must be Base64 of Base64 text; if that overload returns null, GetString throws and
			// the catch below handles it.
			byte[] buffer = Convert.FromBase64String(encoded);
			buffer = Decrypt(buffer);
			encoded = Encoding.ASCII.GetString(buffer);
			return encoded;
		} 
		catch (System.Exception e) 
		{
			UnityEngine.Debug.LogError(string.Format("Decrypt exception={0}", e));
			return string.Empty;
		}
	}
}
