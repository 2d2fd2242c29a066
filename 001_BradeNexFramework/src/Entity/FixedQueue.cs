/*
 * Ring buffer of recent text lines with a fixed capacity. Push overwrites the oldest slot once the
 * buffer is full, and ToString joins the lines it holds, oldest first. Version changes on every
 * Push and Clear, so a reader can tell when its copy of the text is stale.
 */
using System.Text;

namespace BradeNex.Framework.Entity
{
    public class FixedQueue
    {
        /// <summary>
        /// maxLength must be positive. With 0 the array is empty and the first Push indexes past
        /// it.
        /// </summary>
        public FixedQueue(int maxLength = 100)
        {
            MAX_LENGTH = maxLength;
            queue = new string[maxLength];
        }

        private int idxInsert = 0;
        private int count = 0;
        private readonly int MAX_LENGTH;
        private readonly string[] queue;

        private int _version = 0;


        public void Push(string message)
        {
            // A newline is appended to each message. The index wraps to 0 at capacity, so with
            // capacity 3 the fourth push overwrites slot 0.
            queue[idxInsert++] = message + "\n";
            if (idxInsert >= MAX_LENGTH)
            {
                idxInsert = 0;
            }
            // count keeps growing past capacity, so it is the number of pushes since Clear, not
            // the number of lines held.
            ++count;
            ++_version;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(MAX_LENGTH);
            if (count >= MAX_LENGTH)
            {
                // Once the buffer is full, the oldest line sits at idxInsert, so output runs from
                // there to the end and then continues from slot 0. For example, capacity 3 after
                // pushes A, B, C, D holds [D, B, C] with idxInsert 1 and prints B, C, D.
                for (int i = idxInsert; i < MAX_LENGTH; ++i)
                {
                    sb.Append(queue[i]);
                }
            }

            for (int i = 0; i < idxInsert; ++i)
            {
                sb.Append(queue[i]);
            }
            return sb.ToString();
        }

        public int Count { get { return count; } }

        public void Clear()
        {
            idxInsert = 0;
            count = 0;
            for (int i = MAX_LENGTH - 1; i >= 0; --i)
            {
                // Slots are blanked so that old lines cannot reappear in ToString after later
                // pushes.
                queue[i] = "";
            }
            ++_version;
        }

        public int Version { get { return _version; } }
    }
}
