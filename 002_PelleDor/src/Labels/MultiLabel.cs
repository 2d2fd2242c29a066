/*
 * Builds one combined command queue from a list of single labels, copying each label's commands in
 * order and placing the separator line's commands between neighbouring labels. Enumerating a
 * ConcurrentQueue reads a snapshot without dequeuing, so the source labels and the shared line
 * label keep their commands and can be reused.
 */
using System.Collections.Generic;
using PelleDor.Commands;
using PelleDor.Lables;
using PelleDor.Utils;

namespace PelleDor.Labels
{
    public class MultiLabel : AbstractLabel
    {
        List<SingleLabel> _singleLabels;
        LineLabel _lineLabel;

        public MultiLabel(List<SingleLabel> singleLabelList, LineLabel splitLine)
        {
            _singleLabels = singleLabelList;
            this._lineLabel = splitLine;
            ConstructLabel();
        }

        public override void ConstructLabel()
        {
            CommandQueue = new System.Collections.Concurrent.ConcurrentQueue<AbstractCommand>();
            // With three labels A, B, C the result is A, line, B, line, C, and no separator
            // follows the last label. _lineLabel is read only on this branch, so with zero or one
            // label it may be null.
            if (_singleLabels.Count > 1)
            {
                for (int i = 0; i < _singleLabels.Count; i++)
                {
                    foreach (var item in _singleLabels[i].CommandQueue)
                    {
                        CommandQueue.Enqueue(item);
                    }
                    if (i != _singleLabels.Count - 1)
                    {
                        foreach (var item in _lineLabel.CommandQueue)
                        {
                            CommandQueue.Enqueue(item);
                        }
                    }
                }
            }
            else
            {
                foreach (var item in _singleLabels)
                {
                    foreach (var cmd in item.CommandQueue)
                    {
                        CommandQueue.Enqueue(cmd);
                    }
                }
            }
        }
    }
}
