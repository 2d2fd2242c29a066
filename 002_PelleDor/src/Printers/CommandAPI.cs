/*
 * Describes a command catalogue keyed by string, where each command's Execute returns a
 * builder-style executor. The SetParameter overloads, SetCallback, SetErrorCallback, SetRetryCount
 * and SetTimeout each return an executor, so calls can be chained before Start runs the command.
 * Results and errors arrive through the two delegates, both typed as a sender plus an untyped
 * result object.
 */
using System;
using System.Collections.Generic;

namespace PelleDor.Printers
{
    public interface ICommands
    {
        IReadOnlyDictionary<string, ICommand> Commands { get; }
    }

    public interface ICommand
    {
        string Id { get; }

        ICommandExecutor Execute();
    }

    public interface ICommandExecutor
    {
        ICommandExecutor SetParameter(string name, bool value);

        ICommandExecutor SetParameter(string name, int value);

        ICommandExecutor SetParameter(string name, decimal value);

        ICommandExecutor SetParameter(string name, string value);

        ICommandExecutor SetCallback(CommandResultCallback callback);

        ICommandExecutor SetErrorCallback(CommandErrorCallback callback);

        ICommandExecutor SetRetryCount(int count);

        ICommandExecutor SetTimeout(long timeoutMs);

        void Start();
    }

    public delegate void CommandResultCallback(object sender, Object result);
    public delegate void CommandErrorCallback(object sender, Object result);
}
