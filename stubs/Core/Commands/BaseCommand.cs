// Замена внешней сборки Core: команда ядра, её результат и пара Guid'ов для команд над системами.
using System;
using System.Collections.Generic;

namespace Core.Commands
{
    /// <summary>
    /// Команда ядра; исполняет её программатор, он же задаёт результат.
    /// </summary>
    public class BaseCommand
    {
        private BaseCommandResult result;

        public BaseCommand(Guid commandID)
        {
            CommandID = commandID;
        }

        public Guid CommandID { get; }

        /// <summary>
        /// Исполнение без диалогов с пользователем.
        /// </summary>
        public bool SilentMode { get; set; }

        public BaseCommandResult GetResult() => result;

        public void SetResult(BaseCommandResult commandResult)
        {
            result = commandResult;
        }
    }

    public enum CommandResultState
    {
        Success,
        Error
    }

    public class BaseCommandResult
    {
        private readonly CommandResultState state;

        public BaseCommandResult(CommandResultState state)
        {
            this.state = state;
        }

        public CommandResultState GetState() => state;
    }

    /// <summary>
    /// Результат команды добавления: добавленные узлы или код ошибки.
    /// </summary>
    public class AddCommandResult : BaseCommandResult
    {
        private readonly List<AddedNodeItem> addedNodes;
        private readonly int errorCode;

        public AddCommandResult(List<AddedNodeItem> addedNodes, int errorCode = 0)
            : base(errorCode == 0 ? CommandResultState.Success : CommandResultState.Error)
        {
            this.addedNodes = addedNodes;
            this.errorCode = errorCode;
        }

        public IEnumerable<AddedNodeItem> GetAddedNodes() => addedNodes;

        public int GetErrorCode() => errorCode;
    }

    public class AddedNodeItem
    {
        public Guid NodeGuid { get; set; }

        public int NodeNumber { get; set; }
    }

    /// <summary>
    /// Результат команды с сообщениями ядра.
    /// </summary>
    public class ExtendedCommandResult : BaseCommandResult
    {
        private readonly List<CommandMessage> messages;

        public ExtendedCommandResult(CommandResultState state, params CommandMessage[] messages) : base(state)
        {
            this.messages = new List<CommandMessage>(messages);
        }

        public IEnumerable<CommandMessage> GetCommandMessages() => messages;
    }

    public class CommandMessage
    {
        public string Message { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Ошибка изменения пользователя или группы пользователей.
    /// </summary>
    public class ExceptionUpdateUserGroup : Exception
    {
        public ExceptionUpdateUserGroup(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public class PairGuids
    {
        public PairGuids(Guid first, Guid second)
        {
            First = first;
            Second = second;
        }

        public Guid First { get; }

        public Guid Second { get; }
    }
}
