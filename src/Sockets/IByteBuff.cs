using System;
using Common;

namespace Sockets
{
	/// <summary>
	/// byte 缓冲区.
    /// 使用IByteBuff实现类库收到的数据都是按照相应的缓冲区数据规则进行重新组合
	/// </summary>
	public interface IByteBuff : IDestroy
	{
		void Enqueue(Byte[] data);
		/// <summary>
		/// Like Dequeue, but leaves the bytes buffered for a later read.
		/// </summary>
		Byte[] Peek(int size);
		Byte[] Dequeue(int size);
        int Count { get; }
        void Clear(); //清理数据
	}
}
