/*
 * Attribute that marks a method as a custom action, with an integer priority that defaults to 0.
 */
using System;

namespace Uninstaller.CustomActions
{
    internal class CustomAction : Attribute
    {
        public CustomAction(int priority = 0)
        {
            Priority = priority;
        }

        public int Priority { get; }
    }
}
