using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SudoNsb {
    public class Await {
        // A chain of steps that Commit() runs in order; a step waits until Done() is called

        public object Result;
        private readonly List<Action<Await>> _steps = new List<Action<Await>>();
        private int _next;
        private Await _parent;

        [AlternateSignature]
        public extern Await AddAw(Action<Await> fn);

        // Calls fn(this, args...) and waits until it calls Done()
        public Await AddAw(Delegate fn, params object[] args) {
            return AddDl(aw => Script.Literal("{0}({1}, ...{2})", fn, aw, args));
        }

        // Calls fn(this) and waits until it calls Done()
        public Await AddDl(Action<Await> fn) {
            _steps.Add(fn);
            return this;
        }

        // Calls fn(this) and goes on
        public Await AddDx(Action<Await> fn) {
            return AddDl(aw => {
                fn(aw);
                aw.Done();
            });
        }

        public Await AddFn(Action fn) {
            return AddDl(aw => {
                fn();
                aw.Done();
            });
        }

        // Waits until test() is true
        public Await WaitDx(Func<bool> test) {
            return AddDl(aw => aw.Poll(test));
        }

        private void Poll(Func<bool> test) {
            if (test()) Done();
            else Snsb.Defer(() => Poll(test), 100);
        }

        [AlternateSignature]
        public extern void Commit();

        public void Commit(Await parent) {
            _parent = parent;
            Done();
        }

        public void Done() {
            if (_next < _steps.Count) {
                _steps[_next++](this);
            }
            else if (_parent != null) {
                _parent.Done();
            }
        }

        // Goes on only when aw.Result equals value, else the chain stops here
        public static void RequireResultAw(Await aw, object value) {
            if (aw.Result == value) aw.Done();
        }
    }
}
