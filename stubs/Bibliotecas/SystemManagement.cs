// Stand-in for System.Management (WMI, not implemented by Mono), with only what Servidor.MonitoraImpressao and
// ThreadImpressao.cs call. WMI events come from a device, the Windows print spooler, which this host has not:
// the watcher receives no print events, and an event object holds the property values whoever builds it sets.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
        {
        }
    }

    public class ManagementEventWatcher
    {
        public WqlEventQuery Query { get; set; }

        public void Start()
        {
        }

        /// <summary>Waits for the next event; with no print spooler here none comes, so it never returns.</summary>
        public ManagementBaseObject WaitForNextEvent()
        {
            Thread.Sleep(Timeout.Infinite);
            return null;
        }
    }

    public class ManagementPath
    {
        public string ClassName { get; set; }
    }

    /// <summary>Property values by name (ignoring case, as WMI does); a name never set reads as null.</summary>
    public class ManagementBaseObject
    {
        private Dictionary<string, object> propriedades = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ManagementBaseObject()
        {
            ClassPath = new ManagementPath();
        }

        public ManagementPath ClassPath { get; private set; }

        public object this[string propertyName]
        {
            get
            {
                object valor;
                propriedades.TryGetValue(propertyName, out valor);
                return valor;
            }
            set
            {
                propriedades[propertyName] = value;
            }
        }
    }
}
