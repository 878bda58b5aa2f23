/*
 * Delegate shape for an event that passes only a sender and plain EventArgs.
 */
using System;
using System.Windows;

namespace SolraVio.UI.Settings
{
    public delegate void SettingsSavedEventHandler(object sender, EventArgs e);
}
