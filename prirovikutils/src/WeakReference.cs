/*
 * Typed wrapper over the non-generic WeakReference. The constructors pass straight to the base,
 * and Target casts the base target to T, which is null once the target is collected.
 */
using System;
using System.Runtime.Serialization;


namespace prirovik.utils
{

	[Serializable]
	public class WeakReference<T> : WeakReference
		where T : class
	{

		public WeakReference(T target)
			: base(target)
		{ }

		public WeakReference(T target, bool trackResurrection)
			: base(target, trackResurrection)
		{ }

		protected WeakReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public T Target
		{
			get { return (T)base.Target; }
			set { base.Target = value; }
		}

	}

}
