// Замена сборки типов API: результаты команд конфигуратора.
using System;
using System.Collections.Generic;

namespace Telvanor.StreletzIntegral.Api.Types.CommadResults
{
    public enum CommandResultEnum
    {
        Success,
        Error
    }

    public class ApiBaseCommandResult
    {
        public CommandResultEnum Result { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class ApiAddCommandResult : ApiBaseCommandResult
    {
        public List<ApiAddCommandResultItem> AddedNodes { get; set; }
    }

    public class ApiAddCommandResultItem
    {
        public Guid NodeGuid { get; set; }

        public int NodeNumber { get; set; }
    }

    /// <summary>
    /// Результат команды, исполненной позже, по токену команды клиента.
    /// </summary>
    public class ApiCommandTokenResult
    {
        public Guid CommandGuid { get; set; }

        public Guid CommandToken { get; set; }

        public CommandResultEnum Result { get; set; }
    }
}
