/*
 * Base for labels: ConstructLabel fills CommandQueue with the printer commands that print the
 * label.
 */
using System.Collections.Concurrent;
using PelleDor.Commands;

namespace PelleDor.Lables
{
    public abstract class AbstractLabel
    {
        public ConcurrentQueue<AbstractCommand> CommandQueue { get; set; }

        public abstract void ConstructLabel();
    }
}
