/*
 * Models a value that may be absent as an array of zero or one elements. The same object can be
 * enumerated, where a foreach runs once or not at all, or branched on through the Match methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Belvatia.Data.Optional {

    public class Optional<T> : IEnumerable<T> {

        readonly T[] data;

        Optional(T[] data) {
            this.data = data;
        }

        /// <summary>
        /// The element is stored as given, so Create(null) still yields HasValue true.
        /// </summary>
        public static Optional<T> Create(T element) {
            return new Optional<T>(new[] { element });
        }

        public static Optional<T> Empty() {
            return new Optional<T>(new T[0]);
        }

        public IEnumerator<T> GetEnumerator() {
            return ((IEnumerable<T>)this.data).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public bool HasValue {
            get {
                return this.data.Length >= 1;
            }
        }

        public bool IsEmpty {
            get {
                return this.data.Length == 0;
            }
        }

        /// <summary>
        /// Either callback may be null, in which case that branch does nothing.
        /// </summary>
        public void Match(Action<T> onSome, Action onNone) {
            if (HasValue) {
                onSome?.Invoke(data[0]);
            }
            else {
                onNone?.Invoke();
            }
        }

        /// <summary>
        /// Returns whatever the branch that runs produces.
        /// </summary>
        public U Match<U>(Func<T, U> onSome, Func<U> onNone) {
            if (HasValue) {
                return onSome(this.data[0]);
            }
            else {
                return onNone();
            }
        }

        /// <summary>
        /// Call action if not empty
        /// </summary>
        public void MatchSome(Action<T> func) {
            if (this.HasValue && func != null) {
                func(this.data[0]);
            }
        }
    }
}
