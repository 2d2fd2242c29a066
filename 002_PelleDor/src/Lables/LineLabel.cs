/*
 * Builds the command queue for a separator between labels. A Cut line is a single XT command.
 * Every other type becomes a SingleLabel of bitmap data, and that label's queue is reused as this
 * label's queue.
 */
using System.Collections.Concurrent;
using PelleDor.Commands;

namespace PelleDor.Lables
{
    public class LineLabel : AbstractLabel
    {
        SplitLineEnum _lineEnum;
        int _lineWidth;
        int _lineHeigth;

        public SplitLineEnum LineType
        {
            get
            {
                return _lineEnum;
            }
        }

        /// <summary>
        /// This overload makes the line a single column wide.
        /// </summary>
        public LineLabel(SplitLineEnum splitLineEnum, int lineHeigth)
        {
            _lineEnum = splitLineEnum;
            _lineHeigth = lineHeigth;
            _lineWidth = 1;
            ConstructLabel();
        }

        public LineLabel(SplitLineEnum splitLineEnum, int lineWidth, int lineHeigth)
        {
            _lineEnum = splitLineEnum;
            _lineHeigth = lineHeigth;
            _lineWidth = lineWidth;
            ConstructLabel();
        }


        public override void ConstructLabel()
        {
            if (_lineEnum == SplitLineEnum.Cut)
            {
                CommandQueue = new ConcurrentQueue<AbstractCommand>();
                CommandQueue.Enqueue(new GeneralCommand(@"XT"));
            }
            else
            {
                var dataLength = _lineWidth * (_lineHeigth / 8);
                var data = new byte[dataLength];
                for (int i = 0; i < dataLength; i++)
                {
                    // Dashed and Solid each fill every byte with one fixed pattern; None and any
                    // other value leave the bytes zero.
                    switch (_lineEnum)
                    {
                        case SplitLineEnum.Dashed:
                            data[i] = 0x11;
                            break;
                        case SplitLineEnum.Solid:
                            data[i] = 0xFF;
                            break;
                        case SplitLineEnum.None:
                            data[i] = 0x00;
                            break;
                        default:
                            data[i] = 0x00;
                            break;
                    }
                }
                // The line height is passed as the label's Width and the line width as its Height,
                // which matches how column data is laid out in SingleLabel.
                SingleLabel sigleLabel = new SingleLabel(0, 0, _lineHeigth, _lineWidth, data);
                CommandQueue = new ConcurrentQueue<AbstractCommand>();
                CommandQueue = sigleLabel.CommandQueue;
            }
        }

    }
}
