/*
 * Queues actions with their exception handlers. Any thread can add work while one consumer takes
 * all pending entries at once, and every queue access holds a lock on the queue.
 */
using System;
using System.Collections.Generic;

namespace AlohaSatelliteListener
{
    internal delegate void ExceptionHandler(Exception ex);

    internal struct UIThreadAction
    {
        internal Action Action {
            get;
            set;
        }

        internal ExceptionHandler ExceptionHandler {
            get;
            set;
        }
    }

    internal class UIThreadActionsQueue
    {
        private Queue<UIThreadAction> uiThreadActions = new Queue<UIThreadAction>();
        
        internal void Enqueue(Action action, ExceptionHandler exceptionHandler)
        {
            var uiThreadAction = new UIThreadAction() {
                Action = action,
                ExceptionHandler = exceptionHandler
            };
            lock (uiThreadActions) {
                uiThreadActions.Enqueue(uiThreadAction);
            }
        }

        internal IEnumerable<UIThreadAction> DequeueAll()
        {
            lock (uiThreadActions) {
                // Copying and clearing happen under one lock, so a concurrent Enqueue lands in
                // this batch or the next and is never lost or taken twice.
                UIThreadAction[] actions = uiThreadActions.ToArray();
                uiThreadActions.Clear();
                return actions;
            }
        }
    }
}
