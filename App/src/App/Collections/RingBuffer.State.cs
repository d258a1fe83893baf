using System;

namespace App.Collections
{
	internal partial class RingBuffer
	{
		// Called when a slot is pushed onto a full store.
		internal delegate void OverflowHandler(RingBuffer.BufferState state);

		// A store of up to 100 slots; Top is the index of the last slot pushed (-1: empty).
		internal class BufferState
		{
			public int Top = -1;
			public RingBuffer.BufferSlot[] Slots = new RingBuffer.BufferSlot[100];
		}

		// One pushed slot.
		internal class BufferSlot
		{
			public int Position;
			public int Kind;
			public RingBuffer.OverflowHandler Handler;
		}

		// Hand a full store to the overflow handler, if there is one.
		private static void HandleOverflow(RingBuffer.BufferState state, RingBuffer.OverflowHandler handler)
		{
			if (handler != null)
			{
				handler(state);
			}
		}
	}
}
