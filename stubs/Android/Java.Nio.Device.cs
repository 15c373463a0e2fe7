// Stand-in for Xamarin.Android's Java.Nio Buffer and ByteBuffer (Mono.Android): bytes read in order.
namespace Java.Nio
{
	public abstract class Buffer : Java.Lang.Object
	{
		protected int position, limit;

		public int Remaining()
		{
			return limit - position;
		}
	}

	public sealed class ByteBuffer : Buffer
	{
		byte[] data;

		internal static ByteBuffer Wrap(byte[] array)
		{
			return new ByteBuffer { data = array, limit = array.Length };
		}

		public ByteBuffer Get(byte[] dst)
		{
			// Throws IndexOutOfRangeException in this stub, where Java's ByteBuffer.get throws
			// BufferUnderflowException.
			if (dst.Length > Remaining())
				throw new System.IndexOutOfRangeException("buffer underflow");
			System.Array.Copy(data, position, dst, 0, dst.Length);
			position += dst.Length;
			return this;
		}
	}
}
