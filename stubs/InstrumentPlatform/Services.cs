// Stand-in for the instrument platform: its services. What a user would see (errors,
// advisories, what a service is handed) is printed to standard output, one line each.
using System;
using System.Collections.Generic;
using Agilent.SA.Application.Controls;
using Keysight.Ccl.Api;
using Keysight.SA.Data;

namespace Agilent.SA.InstInterfaces
{
    public enum InstrumentStyle { IScreen }
    public enum NotificationCategory { Mode, Measurement }
    public enum SaveRecallPanelType { Export, Import }

    public interface IApplicationInfo { }
    public interface IMeasurementViewContainer { }
    public interface ISaveRecallService { }
    public interface ISaveRecallUI { void Register(SaveRecallPanelType type, string applicationName, SoftPanel panel); }

    public interface IMessageService
    {
        void PostErrorMsg(ScpiStatusNumber number, string text);
        void PostAdvisoryMsg(string text);
    }

    public interface IModeMeasSwitchNotifier
    {
        void AddListener(NotificationCategory category, Action listener);
        void RemoveListener(NotificationCategory category, Action listener);
    }

    public interface IMeasurement
    {
        string Name { get; }
        string ScpiName { get; }
        IDataDictionary DataDictionary { get; }
        IBooleanParameter AverageState { get; }
        void Abort();
        void InitiateMeasurement();
        void WaitMeasureDone();
    }

    public static class InstrumentServiceProvider
    {
        internal static readonly ModeMeasSwitchNotifier Notifier = new ModeMeasSwitchNotifier();
        static readonly Dictionary<Type, object> s_services = new Dictionary<Type, object>
        {
            { typeof(IModeMeasSwitchNotifier), Notifier },
            { typeof(IMessageService), new MessageService() },
            { typeof(ISaveRecallService), new SaveRecallService() },
        };

        public static T GetService<T>() { return (T)s_services[typeof(T)]; }
    }

    class MessageService : IMessageService
    {
        internal static void Post(ScpiStatusNumber number, string text) { Console.WriteLine("error " + (int)number + ": " + text); }
        public void PostErrorMsg(ScpiStatusNumber number, string text) { Post(number, text); }
        public void PostAdvisoryMsg(string text) { Console.WriteLine("advisory: " + text); }
    }

    class ModeMeasSwitchNotifier : IModeMeasSwitchNotifier
    {
        readonly Dictionary<NotificationCategory, Action> m_listeners = new Dictionary<NotificationCategory, Action>();

        public void AddListener(NotificationCategory category, Action listener)
        {
            Action listeners;
            m_listeners.TryGetValue(category, out listeners);
            m_listeners[category] = listeners + listener;
        }

        public void RemoveListener(NotificationCategory category, Action listener)
        {
            Action listeners;
            if (m_listeners.TryGetValue(category, out listeners))
                m_listeners[category] = listeners - listener;
        }

        internal void Notify(NotificationCategory category)
        {
            Action listeners;
            if (m_listeners.TryGetValue(category, out listeners))
                listeners?.Invoke();
        }
    }

    class SaveRecallService : ISaveRecallService, ISaveRecallUI
    {
        public void Register(SaveRecallPanelType type, string applicationName, SoftPanel panel)
        {
            Console.WriteLine("save/recall: " + applicationName + " registers " + type + " panel " + panel.GetType().Name);
        }
    }
}
