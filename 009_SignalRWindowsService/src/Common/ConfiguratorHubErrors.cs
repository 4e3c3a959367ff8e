namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Коды ошибок команд хаба конфигуратора (0 - успех)
    /// </summary>
    public enum ConfiguratorHubErrors
    {
        UnknownError = 1,
        SystemBusy,
        IncorrectConnectionId,
        NotAuthenticated,
        TryingDeleteSystemUserRoot,
        TryingDeleteSegmentUserRoot,
        DeleteCommandForbidden,
        DeleteUserFailureCoreStage,
        INodeNotFound
    }
}
