/*
 * Exposes an underlying model, either untyped or, through the covariant generic form, as T.
 */
namespace Priveria.WPF.MVVM
{
    public interface IModelSource
    {
        object Model { get; }
    }

    public interface IModelSource<out T> : IModelSource
    {
        T ModelNative { get; }
    }
}
