using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;

namespace ICSharpCode.SharpZipLib.BZip2 {

	/// <summary>
	/// An example class to demonstrate compression and decompression of BZip2 streams.
	/// </summary>
	public static class BZip2 {


		/// <summary>
		/// Decompress the <paramref name="inStream">input</paramref> writing 
		/// uncompressed data to the <paramref name="outStream">output stream</paramref>
		/// </summary>
		/// <param name="inStream">The readable stream containing data to decompress.</param>
		/// <param name="outStream">The output stream to receive the decompressed data.</param>
		/// <param name="isStreamOwner">Both streams are closed on completion if true.</param>
		public static void Decompress(Stream inStream, Stream outStream, bool isStreamOwner) 
		{
			// Both streams are required and are checked before either is wrapped.
			if ( inStream == null || outStream == null ) {
				throw new Exception("Null Stream");
			}

			try {
				using(
				BZip2InputStream bzipInput = new BZip2InputStream(inStream)) {
					// With isStreamOwner, disposing bzipInput also closes inStream.
					bzipInput.IsStreamOwner = isStreamOwner;
					// Copies through a 4096-byte buffer until the compressed input ends.
					StreamUtils.Copy(bzipInput, outStream, new byte[4096]);
				}
			}
			finally {
				if ( isStreamOwner ) {
					// outStream is closed by the above call due to isStreamOwner
					// This statement caters for any exceptions that can occur.
					outStream.Close();
				}
			}
		}


		/// <summary>
		/// Compress the <paramref name="inStream">input stream</paramref> sending 
		/// result data to <paramref name="outStream"/>
		/// </summary>
		/// <param name="inStream">The readable stream to compress.></param>
		/// <param name="outStream">The output stream to receive the compressed data.</param>
		/// <param name="isStreamOwner">Both streams are closed on completion if true.</param>
		/// <param name="level">Block size acts as compression level (1 to 9) with 1 giving
		/// the lowest compression and 9 the highest.</param>
		public static void Compress(Stream inStream, Stream outStream, 
            bool isStreamOwner, int level)
		{
			if ( inStream == null || outStream == null ) {
				throw new Exception("Null Stream");
			}

			try {
				using (BZip2OutputStream bzipOutput = new 
				       BZip2OutputStream(outStream, level)) {
					// With isStreamOwner, disposing bzipOutput also closes outStream, and inStream
					// is closed in the finally block.
					bzipOutput.IsStreamOwner = isStreamOwner;
					StreamUtils.Copy(inStream, bzipOutput, new byte[4096]);
				}
			}
			finally {
				if ( isStreamOwner ) {
					// outStream is closed by the above call due to isStreamOwner
					// This statement caters for any exceptions that can occur.
					inStream.Close();
				}
			}
		}
	}
}
