/*
 * Contract for the host application: its settings and current event, user messages, debug text,
 * reporting of critical and warning exceptions, and starting and stopping the remote server, with
 * property change notifications.
 */
using System;
using System.ComponentModel;
using Priveria.Extensions.System;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model;
using Priveria.PhotoMill.Model.ImageCollections;

namespace Priveria.PhotoMill
{
  public interface IApplication : INotifyPropertyChanged
  {
    ApplicationSettings Settings { get; }

    Event CurrentEvent { get; }

    void ShowMessage(string notice);

    // Debug Stuff

    string DebugInfo { get; }

    void OnCriticalException(Exception ex, string exceptionModuleLabel);

    void OnWarningException(Exception ex, string exceptionModuleLabel);

    void RemoteServerStart();

    void RemoteServerStop();
  }
}
