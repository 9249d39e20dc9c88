using System;
using System.IO;

namespace TELVINIA.Utils
{
	/// <summary>
	/// StreamHelper.
	/// </summary>
	public class StreamHelper
	{
	    /// <summary>
	    /// Reads the bytes from a stream until the end is reached. The
	    /// bytes are returned as a byte array. An IOException is
	    /// thrown if any of the underlying IO calls fail.
	    /// </summary>
	    /// <param name="stream">The stream to read data from</param>
	    /// <param name="initialLength">The initial buffer length</param>
	    public static byte[] ReadFully(Stream stream, long initialLength)
	    {
	        // reset pointer just in case we didn't read this earlier
	        if (stream == null) throw new ArgumentNullException("stream");
	        // The starting position is remembered so the finally block can rewind. Reading
	        // therefore starts at the current position, not at 0, but the caller always gets the
	        // stream back where it was.
	        long position = 0;
	        if (stream.CanSeek) {
	            position = stream.Position;
	        }
	        
	        if (initialLength < 1) {
	            // If we've been passed an unhelpful initial length, just
	            // use 32K.
	            if(stream.CanSeek) {
	                // For a seekable stream, the full length is used even though the read starts
	                // at the current position. The buffer can be larger than needed and is trimmed
	                // at the end. An int-sized array bounds initialLength; a stream over 2 GB
	                // makes the allocation fail.
	                initialLength = stream.Length;
	                
	                if (stream.Length < 1)
	                    initialLength = 32768;
	            } else {
	                initialLength = 32768;
	            }
	        }
	
	        try 
	        {
	            byte[] buffer = new byte[initialLength];
	            int offset = 0;
	            int chunk;

	            while ((chunk = stream.Read(buffer, offset, buffer.Length-offset)) > 0)
	            {
	                offset += chunk;

	                // If we've reached the end of our buffer, check to see if there's
	                // any more information
	                if (offset == buffer.Length)
	                {
	                    int nextByte = stream.ReadByte();

	                    // End of stream? If so, we're done
	                    if (nextByte==-1)
	                    {
	                        return buffer;
	                    }
	
	                    // Nope. Resize the buffer, put in the byte we've just
	                    // read, and continue
	                    byte[] newBuffer = new byte[buffer.Length*2];
	                    Array.Copy(buffer, newBuffer, buffer.Length);
	                    newBuffer[offset] = (byte)nextByte;
	                    buffer = newBuffer;
	                    offset++;
	                }
	            }

	            // Buffer is now too big. Shrink it.
	            byte[] ret = new byte[offset];
	            Array.Copy(buffer, ret, offset);
	            return ret;
	        }
	        finally
	        {
	            if (stream.CanSeek) {
	                stream.Position = position;
	            }
	        }
	    }

	    /// <summary>
	    /// Reads the bytes from a stream until the end is reached. The
	    /// bytes are returned as a byte array. An IOException is
	    /// thrown if any of the underlying IO calls fail.
	    /// </summary>
	    /// <param name="reader">The reader to read the data from</param>
	    /// <param name="initialLength">The initial buffer length</param>
	    public static byte[] ReadFully(BinaryReader reader, long initialLength)
	    {
			if (reader == null) throw new ArgumentNullException("reader");
		
	        if (initialLength < 1) {
	            // If we've been passed an unhelpful initial length, just
	            // use 32K.
	            if(reader.BaseStream != null && reader.BaseStream.CanSeek) {
	                // Uses the base stream length but not its position, so a partly read stream
	                // still gets a buffer for its full length.
	                initialLength = reader.BaseStream.Length;
	                
	                if (reader.BaseStream.Length < 1)
	                    initialLength = 32768;
	            } else {
	                initialLength = 32768;
	            }
	        }
			
			byte[] buffer = new byte[initialLength];
			int offset = 0;
			int chunk;

			while ((chunk = reader.Read(buffer, offset, buffer.Length-offset)) > 0) {
				offset += chunk;

				// If we've reached the end of our buffer, check to see if there's
				// any more information
				if (offset == buffer.Length) {
					// The probe reads the base stream directly, which skips any data that is
					// buffered inside the reader.
					int nextByte = reader.BaseStream.ReadByte();

					// End of stream? If so, we're done
					if (nextByte==-1) {
						return buffer;
					}
	
					// Nope. Resize the buffer, put in the byte we've just
					// read, and continue
					byte[] newBuffer = new byte[buffer.Length*2];
					Array.Copy(buffer, newBuffer, buffer.Length);
					newBuffer[offset] = (byte)nextByte;
					buffer = newBuffer;
					offset++;
				}
			}

			// Buffer is now too big. Shrink it.
			byte[] ret = new byte[offset];
			Array.Copy(buffer, ret, offset);
			return ret;
	    }

		/// <summary>
		/// Copies all the data from the source stream to the
		/// destination stream.
		/// </summary>
		public static void Copy(Stream source, Stream destination)
		{
		    // Reads until Read returns 0. The source is not rewound and is not closed.
		    byte[] buffer = new byte[32768];

		    if (source == null) {
		        throw new ArgumentNullException("source");
		    }
		    if (destination == null) {
		        throw new ArgumentNullException("destination");
		    }

		    bool finished = false;
		    while (!finished)
		    {
		        int chunk=source.Read(buffer, 0, buffer.Length);
		        if (chunk > 0)
		        {
		            destination.Write(buffer, 0, chunk);
		        }
		        else
		        {
		            // No more data
		            destination.Flush();
		            // The destination is flushed once at the end, not after each chunk.
		            finished = true;
		        }
		    }
		}
	}
}
