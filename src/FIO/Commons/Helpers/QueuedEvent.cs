/*
 * Pairs an Action with a float time value. Both are public and set together by the constructor.
 */
using System;
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Helpers {
    public class QueuedEvent {

        public float time;
        public Action action;

        public QueuedEvent(Action action, float time) {
            this.time = time;
            this.action = action;
        }
    }
}
