/*
 * Pushes a slot recording position, kind and handler onto the stack in the shared state, diverting
 * to overflow handling once the index reaches 100.
 */
namespace App.Collections
{
    internal partial class RingBuffer
    {
        private static void PushSlot(RingBuffer.BufferState state, int position, int kind, RingBuffer.OverflowHandler handler)
        {
            RingBuffer.BufferSlot slot = new RingBuffer.BufferSlot();
            // Top advances before the bound test, so with Top at 99 it becomes 100, fails the
            // check and goes to HandleOverflow.
            state.Top++;
            bool hasRoom = state.Top < 100;
            if (!hasRoom)
            {
                HandleOverflow(state, handler);
            }
            else
            {
                state.Slots[state.Top] = slot;
                slot.Position = position;
                slot.Kind = kind;
                slot.Handler = handler;
            }
        }
    }
}
