/*
 * Lets dynamic code use a COM object's properties, methods, single-argument indexer and
 * enumeration by forwarding each operation to the wrapped object through reflection's InvokeMember
 * or a dynamic call. Results that are COM objects come back wrapped again, and wrapper arguments
 * are unwrapped before forwarding. This keeps chained access such as a.b.c() dynamic at every
 * step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace prirovik.utils
{
    public class ComWrapper : DynamicObject
    {
        private object _comObject;
        private Type _type;

        public ComWrapper(object comObject)
        {
            this._comObject = comObject;
            // The runtime type is captured once and reused for every reflected member call.
            this._type = _comObject.GetType();
        }

        public object WrappedObject
        {
            get { return this._comObject; }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = Wrap(_type.InvokeMember(
                binder.Name,
                BindingFlags.GetProperty,
                null,
                _comObject,
                null));
            // Success is always reported, so a failed lookup surfaces as an exception from
            // InvokeMember rather than a binder fallback.
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _type.InvokeMember(
                binder.Name,
                BindingFlags.SetProperty,
                null,
                _comObject,
                new object[] { Unwrap(value) });
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            // Arguments are unwrapped so the COM side receives raw objects, not wrappers.
            result = Wrap(_type.InvokeMember(
                binder.Name,
                BindingFlags.InvokeMethod,
                null,
                _comObject,
                args.Select(arg => Unwrap(arg)).ToArray()));
            return true;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            // Only conversion to non-generic IEnumerable is handled, which is what foreach over a
            // dynamic value requests.
            if (binder.Type.Equals(typeof(IEnumerable)) && _comObject is IEnumerable)
            {
                result = Enumerate();
                return true;
            }
            else
            {
                result = null;
                // Returning false lets the runtime binder report the failed conversion.
                return false;
            }
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            // Multi-index access is deferred to the base implementation, which does not handle it.
            if (indexes.Length == 1)
            {
                result = Wrap(((dynamic)_comObject)[indexes[0]]);
                return true;
            }
            else
                return base.TryGetIndex(binder, indexes, out result);
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            if (indexes.Length == 1)
            {
                ((dynamic)_comObject)[indexes[0]] = Unwrap(value);
                return true;
            }
            else
                return base.TrySetIndex(binder, indexes, value);
        }

        private object Wrap(object obj)
        {
            // Non-COM results such as strings, numbers or null pass through unchanged.
            if (obj != null && obj.GetType().IsCOMObject)
                return new ComWrapper(obj);
            return obj;
        }

        private object Unwrap(object obj)
        {
            return obj is ComWrapper ? ((ComWrapper)obj)._comObject : obj;
        }

        /// <summary>
        /// Items are wrapped lazily as the caller iterates.
        /// </summary>
        private IEnumerable Enumerate()
        {
            foreach (var item in (IEnumerable)_comObject)
                yield return Wrap(item);
        }
    }
}
