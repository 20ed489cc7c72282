/*
 * Pairs a cancellable step of work with the text shown or logged for it; both are fixed at
 * construction.
 */
using System;
using System.Threading;

namespace UpgradeTasks
{
    internal class ActionDefinition
    {
        public ActionDefinition(Action<CancellationToken> action, string description)
        {
            Action = action;
            Description = description;
        }

        public Action<CancellationToken> Action { get; }

        public string Description { get; }
    }
}
