namespace Priveria.Extensions.System
{
    /// <summary>
    /// How much of an object a copy takes: None gives a blank object, Deep also copies child
    /// collections, Full also duplicates the objects it references.
    /// </summary>
    public enum CopyDepth
    {
        None = 0,
        Deep = 1,
        Full = 2
    }

    public interface ICopyable
    {
        ICopyable CopyObject(CopyDepth depth);
    }

    public interface ICopyable<T> : ICopyable
    {
        T Copy(CopyDepth depth);

        TResult CopyAs<TResult>(CopyDepth depth) where TResult : T;
    }

    /// <summary>
    /// Base of objects that copy themselves: a subclass makes the new instance and fills it.
    /// </summary>
    public abstract class CopyableObject<T> where T : CopyableObject<T>
    {
        protected abstract T DoNewCopyInstance(CopyDepth depth);

        protected virtual void DoFillCopyInstance(T target, CopyDepth depth)
        {
        }

        public TResult CopyAs<TResult>(CopyDepth depth = CopyDepth.Deep) where TResult : T
        {
            T target = DoNewCopyInstance(depth);
            DoFillCopyInstance(target, depth);
            return target.CastTo<TResult>(true);
        }
    }
}
