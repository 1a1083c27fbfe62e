using System;
using System.Runtime.Serialization;

// Weak reference allows you to track objects without stopping them being garbage collected
// Useful for runtime dependency/reference type allocation tracking
[Serializable]
public class WeakReference<T> : WeakReference where T : class
{
    public WeakReference()
        : base(null)
    {
        // Intentionally left blank.
    }

    public WeakReference(T target)
        : base(target)
    {
        // Intentionally left blank.
    }

    public WeakReference(T target, bool trackResurrection)
        : base(target, trackResurrection)
    {
        // Intentionally left blank.
    }

    /// <summary>
    /// The base class is ISerializable, so this constructor is required for [Serializable] to
    /// round-trip.
    /// </summary>
    protected WeakReference(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Intentionally left blank.
    }

    /// <summary>
    /// This hides the base property. Code holding the base type still sees object.
    /// </summary>
    public new T Target
    {
        // Gives null once the target has been collected.
        get { return (T)base.Target; }
        set { base.Target = value; }
    }

    public static implicit operator WeakReference<T>(T target)
    {
        // A null target is rejected rather than wrapped.
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        return new WeakReference<T>(target);
    }

    public static implicit operator T(WeakReference<T> reference)
    {
        // Yields null both for a null reference and for a collected target.
        return reference?.Target;
    }
}
