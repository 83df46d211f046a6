/*
 * Shows a developer tab that lists export scheduler tasks with their state and a text progress
 * bar, plus buttons to pause, resume, cancel, remove and schedule test tasks. Scheduler callbacks
 * do not touch the list; they only wrap their arguments in a Message and enqueue it. Each Update
 * swaps the two queues and drains the one that was swapped out, turning messages into RenderItem
 * entries on the main thread. Render, called by DeveloperGUIWindowManager through
 * IDeveloperGUIWindow, then draws those entries and can remove finished ones. A task's SCHEDULED
 * message must be processed before any other message for its contextId, because later messages
 * look it up with the dictionary indexer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Jalvorix.Configuration;
using TaskManagement;
using UnityEngine;

public class ExportSchedulerGUIWindow : MonoBehaviour, IDeveloperGUIWindow
{
    //============================================================
    // contained private structs
    /// <summary>
    /// Messages are queued by the ExportScheduler callbacks and processed on the Main Thread
    /// </summary>
    private struct Message
    {
        public enum MessageType
        {
            SCHEDULED,
            INITIATED,
            COMPLETED,
            CANCELLED,
            FAILED,
        }

        public MessageType messageType;
        public uint contextId;
        /// <summary>
        /// Only SCHEDULED messages fill task, progressor and cancellationTokenSource; only FAILED
        /// messages fill exception. Other messages leave them null.
        /// </summary>
        public ITask task;
        public Progress<float> progressor;
        public CancellationTokenSource cancellationTokenSource;
        public Exception exception;
    }
    
    /// <summary>
    /// RenderItem represents a task within the scheduler
    /// It maintains mutatable state about relative tasks, and provides entry function for message listeners to update the state
    /// </summary>
    private class RenderItem
    {
        public enum ItemState
        {
            NONE,
            SCHEDULED,
            INITIATED,
            COMPLETED,
            /// <summary>
            /// Set only by Render, when a SCHEDULED item's token has been cancelled but the
            /// scheduler has not yet reported CANCELLED.
            /// </summary>
            TOBECANCELLED,
            CANCELLED,
            FAILED,
        }
        
        public ItemState state;
        public uint contextId;
        public ITask task;
        public Progress<float> progressor;
        public CancellationTokenSource cancellationTokenSource;
        public Exception exception;
        
        public float progress;

        /// <summary>
        /// COMPLETED, CANCELLED and FAILED count as done; these are the states that "Clear Log"
        /// removes.
        /// </summary>
        public bool IsDone()
        {
            return state == ItemState.COMPLETED || state == ItemState.CANCELLED || state == ItemState.FAILED;
        }

        /// <summary>
        /// Subscribed to the task's Progress&lt;float&gt;, which calls its handlers through the
        /// synchronization context captured when it was constructed. The value is later turned into
        /// the text bar in Render.
        /// </summary>
        internal void OnProgressChanged(object a, float e)
        {
            this.progress = e;
        }
    }

    //==================================================================
    //Contained private data
    private List<RenderItem> renderItems = new List<RenderItem>();
    /// <summary>
    /// Keyed by contextId so that messages after SCHEDULED can find their item; renderItems keeps
    /// the display order.
    /// </summary>
    private Dictionary<uint, RenderItem> renderItemLookup = new Dictionary<uint, RenderItem>();
    private ConcurrentQueue<Message> swapQueue1 = new ConcurrentQueue<Message>();
    private ConcurrentQueue<Message> swapQueue2 = new ConcurrentQueue<Message>();
    /// <summary>
    /// Callbacks enqueue into whichever of the two queues this points at; SwapMessageQueue flips
    /// it. It stays null until Awake assigns it.
    /// </summary>
    private ConcurrentQueue<Message> messageQueue;

    int windowWidth = 480;
    float windowHeight = 322;

    private bool autoClearCompleted;

    //==================================================================
    //Unity Functions
    private void Awake()
    {
        // With the flag off, the component is disabled before registering, so no tab appears and
        // Unity does not call Start, which means no scheduler callbacks are subscribed.
        if(!SettingsManager.Current.GetValue("FeatureFlags.UseCrossSceneExports", false))
        {
            enabled = false;
            return;
        }
        
        DeveloperGUIWindowManager manager = FindObjectOfType<DeveloperGUIWindowManager>();
        manager.RegisterWindow(this, "Export Scheduler");

        this.messageQueue = swapQueue1;
    }

    void Start()
    {
        // Runs after Awake, so messageQueue is already set when the first callback can arrive.
        StudioRuntimeUnity.GetExportScheduler().onTaskScheduled += ExportClipScheduler_onTaskScheduled;
        StudioRuntimeUnity.GetExportScheduler().onTaskInitiated += ExportClipScheduler_onTaskInitiated;
        StudioRuntimeUnity.GetExportScheduler().onTaskCompleted += ExportClipScheduler_onTaskCompleted;
        StudioRuntimeUnity.GetExportScheduler().onTaskCancelled += ExportClipScheduler_onTaskCancelled;
        StudioRuntimeUnity.GetExportScheduler().onTaskFailed += ExportClipScheduler_onTaskFailedWithException;
    }
    
    void Update()
    {
        // After the swap, new callbacks write to the other queue, so this loop drains a queue that
        // is no longer the target.
        ConcurrentQueue<Message> swapped = SwapMessageQueue();
        
        Message message;
        while(swapped.TryDequeue(out message))
        {
            ProcessMessage(ref message);
        }
        
        //This would destroy anything added since the swap, but we shouldn't see predictably anything...? possibly just race conditions
        swapped.Clear();
    }
    
    /// <summary>
    /// Flips messageQueue between swapQueue1 and swapQueue2 and returns the one it pointed at
    /// before the flip.
    /// </summary>
    private ConcurrentQueue<Message> SwapMessageQueue()
    {
        var queue = this.messageQueue;

        if (queue == this.swapQueue1)
        {
            this.messageQueue = swapQueue2;
            return queue; //this one has been swapped out, so allow it to be read
        }
        else
        {
            this.messageQueue = swapQueue1;
            return queue;
        }
    }

    private void ExportClipScheduler_onTaskFailedWithException(ITaskScheduler scheduler, uint contextId, ITask task,
        Progress<float> progressor, CancellationTokenSource cancellationTokenSource, Exception exception)
    {
        Message message = new Message()
        {
            messageType = Message.MessageType.FAILED,
            contextId = contextId,
            exception = exception,
        };
        
        messageQueue.Enqueue(message);
    }

    private void ExportClipScheduler_onTaskCancelled(ITaskScheduler scheduler, uint contextId, ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource)
    {
        Message message = new Message()
        {
            messageType = Message.MessageType.CANCELLED,
            contextId = contextId
        };
        
        messageQueue.Enqueue(message);
    }

    private void ExportClipScheduler_onTaskCompleted(ITaskScheduler scheduler, uint contextId, ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource)
    {
        Message message = new Message()
        {
            messageType = Message.MessageType.COMPLETED,
            contextId = contextId
        };
        
        messageQueue.Enqueue(message);
    }

    private void ExportClipScheduler_onTaskInitiated(ITaskScheduler scheduler, uint contextId, ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource)
    {
        Message message = new Message()
        {
            messageType = Message.MessageType.INITIATED,
            contextId = contextId
        };
        
        messageQueue.Enqueue(message);
    }

    private void ExportClipScheduler_onTaskScheduled(ITaskScheduler scheduler, uint contextId, ITask task, Progress<float> progressor, CancellationTokenSource cancellationTokenSource)
    {
        Message message = new Message()
        {
            messageType = Message.MessageType.SCHEDULED,
            contextId = contextId,
            task = task,
            progressor = progressor,
            cancellationTokenSource = cancellationTokenSource
        };
        
        messageQueue.Enqueue(message);
    }

    /// <summary>
    /// Unsubscribes from progress before dropping the item, so the Progress&lt;float&gt; no longer
    /// holds a reference to it.
    /// </summary>
    private void RemoveRenderItem(RenderItem renderItem)
    {
        if (renderItem.progressor != null)
        {
            renderItem.progressor.ProgressChanged -= renderItem.OnProgressChanged;
        }
        renderItemLookup.Remove(renderItem.contextId);
        renderItems.Remove(renderItem);
    }
    
    /// <summary>
    /// Advances the RenderItem for the message's contextId. Add throws if a contextId is scheduled
    /// twice, and the indexer throws KeyNotFoundException for a contextId that has no entry, for
    /// example one already removed.
    /// </summary>
    private void ProcessMessage(ref Message message)
    {
        switch (message.messageType)
        {
            case Message.MessageType.SCHEDULED:
            {
                RenderItem item = new RenderItem()
                {
                    contextId = message.contextId,
                    task = message.task,
                    progressor = message.progressor,
                    cancellationTokenSource = message.cancellationTokenSource,
                    state = RenderItem.ItemState.SCHEDULED
                };

                if (item.progressor != null)
                {
                    // Subscribed here, on the main thread, rather than in the scheduler callback.
                    item.progressor.ProgressChanged += item.OnProgressChanged;
                }
                
                renderItemLookup.Add(message.contextId, item);
                renderItems.Add(item);
                break;
            }
            case Message.MessageType.INITIATED:
                renderItemLookup[message.contextId].state = RenderItem.ItemState.INITIATED;
                break;
            case Message.MessageType.COMPLETED:
                RenderItem renderItem = renderItemLookup[message.contextId];
                renderItem.state = RenderItem.ItemState.COMPLETED;

                // When auto clear is on, a finished item leaves the list as soon as its message is
                // processed. The same rule applies to CANCELLED and FAILED.
                if (autoClearCompleted)
                {
                    RemoveRenderItem(renderItem);
                }
                
                break;
            case Message.MessageType.CANCELLED:
                RenderItem cancelledItem = renderItemLookup[message.contextId];
                cancelledItem.state = RenderItem.ItemState.CANCELLED;
                if (autoClearCompleted)
                {
                    RemoveRenderItem(cancelledItem);
                }
                
                break;
            case Message.MessageType.FAILED:
                RenderItem failedItem = renderItemLookup[message.contextId];
                failedItem.state = RenderItem.ItemState.FAILED;
                failedItem.exception = message.exception;
                
                if (autoClearCompleted)
                {
                    RemoveRenderItem(failedItem);
                }
                break;
        }
    }
    
    public Vector2 GetWindowSize()
    {
        return new Vector2(windowWidth, windowHeight);
    }

    /// <summary>
    /// Draws a row of controls at drawRect's top, then one 22-pixel row per item. Each row has a
    /// 200-wide box, the task name at x+5, the progress bar at x+105 and state-specific controls at
    /// x+210.
    /// </summary>
    public void Render(Rect drawRect)
    {
        float controlsY = drawRect.y;
        autoClearCompleted = GUI.Toggle(new Rect(drawRect.x, controlsY, 200, 20), autoClearCompleted, "Auto Clear Completed");
        
        if (GUI.Button(new Rect(drawRect.x + 205, controlsY, 80, 20), "Clear Log"))
        {
            for (int i = 0; i < renderItems.Count; i++)
            {
                RenderItem renderItem = renderItems[i];
                if (renderItem.IsDone())
                {
                    RemoveRenderItem(renderItem);
                    // Steps back so the item that shifted into index i is checked on the next
                    // pass.
                    i--;
                }
            }
        }

        // Pause and Resume share one slot; which one is drawn follows the scheduler's IsProcessing
        // flag.
        if (StudioRuntimeUnity.GetExportScheduler().IsProcessing)
        {
            if (GUI.Button(new Rect(drawRect.x + 205 + 80, controlsY, 80, 20), "Pause"))
            {
                StudioRuntimeUnity.GetExportScheduler().Pause();
            }
        }
        else
        {
            if (GUI.Button(new Rect(drawRect.x + 205 + 80, controlsY, 80, 20), "Resume"))
            {
                StudioRuntimeUnity.GetExportScheduler().Resume();
            }
        }

        if (GUI.Button(new Rect(drawRect.x + 205 + 80 + 80, controlsY, 120, 20), "Random Task"))
        {
            var cancellationToken = new CancellationTokenSource();
            // Wait time is 1000 to 24000 ms, because Next's upper bound is exclusive. Next(1, 10)
            // yields 1 to 9, and only 7, 8 or 9 pass the > 6 test, so about one task in three
            // fails. The same CancellationTokenSource goes to the task and to the scheduler.
            StudioRuntimeUnity.GetExportScheduler().ScheduleTask(new TestTask(TestTask.random.Next(1, 25) * 1000, TestTask.random.Next(1, 10) > 6, $"Task no. {TestTask.testTaskCounter++}", cancellationToken), new Progress<float>(), cancellationToken);
        }
        float yMax = controlsY;
        yMax += 20;
        for (int i = 0; i < renderItems.Count; yMax += 22, i++)
        {
            RenderItem item = renderItems[i];
            GUI.Box(new Rect(drawRect.x, yMax, 200, 20), "");


            Color oldColor = GUI.color;
            
            //if we cancel the task, it is not to be cancelled until ... we report as such
            if (item.state == RenderItem.ItemState.SCHEDULED && item.cancellationTokenSource.IsCancellationRequested)
            {
                item.state = RenderItem.ItemState.TOBECANCELLED;
            }
            
            if (item.state == RenderItem.ItemState.FAILED)
            {
                // The colour is set before the name label and restored right after it, so only the
                // task name is tinted.
                GUI.color = Color.red;
            }
            if (item.state == RenderItem.ItemState.CANCELLED || item.state == RenderItem.ItemState.TOBECANCELLED)
            {
                GUI.color = Color.yellow;
            }
            
            GUI.Label(new Rect(drawRect.x + 5, yMax, 100, 20), item.task.ToString());
            GUI.color = oldColor;

            float characters = 8; //8 char total
            // floor(progress * 8). For example, 0.5 gives 4, which draws 8 '-' followed by 4 '_'
            // as "|--------____|". A value of 1.0 gives 16 '-' and no '_'.
            int progress = Mathf.FloorToInt(item.progress / (1f/characters));

            string progressString = new string('-', progress * 2);
            string leftString = new string('_', (int) (characters - progress));

            GUI.Label(new Rect(drawRect.x + 5 + 100, yMax, 100, 20), $"|{progressString}{leftString}|");

            float badly_named_variable = drawRect.x + 5 + 100 + 100 + 5;
            
            
            //depending on the status, can have different 'remove' buttons etc
            switch (item.state)
            {
                     
                // Both pending states draw the same Cancel button; it cancels the token, and the
                // row's state changes only when the scheduler reports back.
                case RenderItem.ItemState.SCHEDULED:
                    //shares the cancel button with the initiated state
                case RenderItem.ItemState.INITIATED:
                    
                    if (GUI.Button(new Rect(badly_named_variable, yMax, 65, 20), "Cancel"))
                    {
                        item.cancellationTokenSource.Cancel();
                    }
                    
                    break;
                case RenderItem.ItemState.TOBECANCELLED:
                    GUI.Label(new Rect(badly_named_variable, yMax, 100, 20), "To be cancelled." );
                    break;
                case RenderItem.ItemState.COMPLETED:
                    if (GUI.Button(new Rect(badly_named_variable, yMax, 65, 20), "Remove"))
                    {
                        RemoveRenderItem(item);
                        i--; //we want the previous button to take the vacated Y space, so that we know we have clicked it!
                    }
                    
                    break;
                case RenderItem.ItemState.CANCELLED:
                    
                    if (GUI.Button(new Rect(badly_named_variable, yMax, 65, 20), "Remove"))
                    {
                        RemoveRenderItem(item);
                        i--;
                    }
                    break;
                case RenderItem.ItemState.FAILED:
                    
                    if (GUI.Button(new Rect(badly_named_variable, yMax, 65, 20), "Remove"))
                    {
                        RemoveRenderItem(item);
                        i--;
                    }
                    else
                    {
                        // The exception message is both the label text and its tooltip. It is
                        // drawn only when Remove was not clicked, because after removal the row is
                        // gone.
                        GUI.Label(new Rect(badly_named_variable + 65 + 5, yMax, 200, 20), new GUIContent(item.exception.Message, item.exception.Message));
                    }
                    break;
            }
        }
    }
}
