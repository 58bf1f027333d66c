/*
 * Event argument that carries a list of AlarmConfigEntry values, stored by its constructor without
 * any check.
 */
using System;
using System.Collections.Generic;
using Veltelio.UnityWebService.Client;

namespace Veltelio
{
    public class ConnectedEventArgs : EventArgs
    {
        public List<AlarmConfigEntry> ClientAlarms;

        public ConnectedEventArgs(List<AlarmConfigEntry> clientAlarms)
        {
            ClientAlarms = clientAlarms;
        }
    }
}
