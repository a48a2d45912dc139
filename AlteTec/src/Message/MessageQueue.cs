/*
 * Holds outgoing messages in three FIFO queues, by priority, and picks which one goes out next.
 * Urgent messages always come first; otherwise normal and background messages are interleaved, so
 * background still gets a share. Picking and removing are separate steps: GetNextMessage only
 * peeks, and the caller must later pass the same info to PopMessage, which removes it by id from a
 * queue head. Every queue access happens under one lock.
 */
namespace AlteTec.Message
{
    using System.Collections.Generic;
    using Elravo.Utils.Annotations;
    using Elravo.Utils.Logger;
    using Elravo.Utils.StaticUtils;

    [Annotation(
        Author = "Jane Doe",
        Priority = AnnotationPriority.Medium,
        Description = "Needs refactoring to have a full blown version")]
    public class MessageQueue
    {
        private readonly Queue<MessageInfo> mUrgentMessages;
        private readonly Queue<MessageInfo> mNormalMessages;
        private readonly Queue<MessageInfo> mBackgroundMessages;
        /// <summary>
        /// Counts scheduling passes between normal and background. Its low two bits decide whose
        /// turn it is.
        /// </summary>
        private int mQueueCounter = 0;
        private Logger mLog;
        private readonly object mThisLock = new object();

        public int Length
        {
            get
            {
                lock (mThisLock)
                {
                    return mUrgentMessages.Count + mNormalMessages.Count + mBackgroundMessages.Count;
                }
            }
        }

        public Logger Logger
        {
            // With no logger set, each read returns a new DummyLogger. The setter turns null into
            // a DummyLogger, so logging calls never hit null.
            get { return mLog ?? new DummyLogger(); }
            set { mLog = value ?? new DummyLogger(); }
        }

        public MessageQueue()
        {
            mUrgentMessages = new Queue<MessageInfo>();
            mNormalMessages = new Queue<MessageInfo>();
            mBackgroundMessages = new Queue<MessageInfo>();
        }

        public void EnqueueMessage(ConnectionInfo aTarget, MessageBase aMessage, int aMessageId)
        {
            MessageInfo info = new MessageInfo(aMessage, aMessageId);
            // The targets are added and the entry is queued under the same lock, so a consumer
            // never sees an entry with an incomplete target list.
            lock (mThisLock)
            {
                info.Targets.Add(aTarget);
                PutIntoQueue(info, aMessage.Priority);
            }
            Logger.Trace("{2}: Message for single target of type {0} enqued as Id {1} with prio: {3}", aMessage.GetType().Name, aMessageId, StringUtils.ThreadIdName(System.Threading.Thread.CurrentThread), aMessage.Priority);
        }
        
        public void EnqueueMessage(IEnumerable<ConnectionInfo> aTargets, MessageBase aMessage, int aMessageId)
        {
            MessageInfo info = new MessageInfo(aMessage, aMessageId);
            lock (mThisLock)
            {
                info.Targets.AddRange(aTargets);
                PutIntoQueue(info, aMessage.Priority);
            }
            Logger.Trace("{2}: Message for multiple targets of type {0} enqued as Id {1} with prio: {3}", aMessage.GetType().Name, aMessageId, StringUtils.ThreadIdName(System.Threading.Thread.CurrentThread), aMessage.Priority);
        }

        /// <summary>
        /// Each pass increments the counter; values whose low two bits are 3 give background a
        /// turn, and all others give normal a turn. With both queues filled, counters 1 and 2 pick
        /// normal, 3 picks background, 4 through 6 pick normal, and 7 picks background, about three
        /// normal messages per background one. An empty queue just passes its turn, so the loop
        /// ends within four passes. Urgent picks don't advance the counter, but repeated peeks
        /// before a pop do.
        /// </summary>
        public MessageInfo GetNextMessage()
        {
            lock (mThisLock)
            {
                if (mUrgentMessages.Count > 0)
                {
                    return (mUrgentMessages.Peek());
                }

                if (mNormalMessages.Count + mBackgroundMessages.Count > 0)
                {
                    do
                    {
                        mQueueCounter++;
                        if ((mQueueCounter & 3) == 3)
                        {
                            if (mBackgroundMessages.Count > 0)
                            {
                                return mBackgroundMessages.Peek();
                            }
                        }
                        else if (mNormalMessages.Count > 0)
                        {
                            break;
                        }
                    } while (true);

                    // Reached only through the break, which happens only when the normal queue is
                    // non-empty.
                    return (mNormalMessages.Peek());
                }
                return null;
            }
        }

        /// <summary>
        /// Only queue heads are compared, in urgent, normal and background order, and by message
        /// id. If the same id heads two queues, the higher-priority one is removed. An info that
        /// isn't at any head is logged and left in place.
        /// </summary>
        public void PopMessage(MessageInfo aInfo)
        {
            lock (mThisLock)
            {
                if (mUrgentMessages.Count > 0 && 
                    mUrgentMessages.Peek().MessageId == aInfo.MessageId)
                {
                    mUrgentMessages.Dequeue();   
                }
                else if (mNormalMessages.Count > 0 && 
                    mNormalMessages.Peek().MessageId == aInfo.MessageId)
                {
                    mNormalMessages.Dequeue();
                }
                else if (mBackgroundMessages.Count > 0 && 
                    mBackgroundMessages.Peek().MessageId == aInfo.MessageId)
                {
                    mBackgroundMessages.Dequeue();
                }
                else
                { // should never happen
                    Logger.Warning("{1}: no priority queue contains the requested message with Id: {0},ignoring",
                        aInfo.MessageId, StringUtils.ThreadIdName(System.Threading.Thread.CurrentThread));
                }
            }
        }

        /// <summary>
        /// Any priority value other than Urgent or Background goes to the normal queue.
        /// </summary>
        private void PutIntoQueue(MessageInfo aMessageInfo, MessagePriority aPriority)
        {
            switch (aPriority)
            {
                case MessagePriority.Urgent:
                    mUrgentMessages.Enqueue(aMessageInfo);
                    break;
                case MessagePriority.Background:
                    mBackgroundMessages.Enqueue(aMessageInfo);
                    break;
                case MessagePriority.Normal:
                default:
                    mNormalMessages.Enqueue(aMessageInfo);
                    break;
            }
        }
    }
}
