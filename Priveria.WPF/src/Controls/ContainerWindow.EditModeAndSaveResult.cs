/*
 * Declares the modes a ContainerWindow can be opened in, the signature of its save event handler,
 * and save outcomes whose default zero value is UNDEFINED.
 */
using Priveria.WPF.Exceptions;
using System.Windows;
using System.ComponentModel;
using Priveria.WPF.MVVM;

namespace Priveria.WPF.Controls
{
    public enum ContainerWindowEditMode
    {
        ReadOnly = 1,
        ReadWrite = 2,
        ReadWriteNoCancel = 3,
        SplashWindow = 4,
    }

    public delegate void ContainerWindowSaveEventHandler(ContainerWindow sender, ContainerWindowSaveEventArgs e);
    
    public enum ContainerWindowSaveResult
    {
        UNDEFINED = 0,
        Success = 1,
        Failure = 2,
    }
}
