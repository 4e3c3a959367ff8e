/*
 * Exposes configuration operations to hub clients: reading export key types and the XML
 * configuration, listing system and segment user groups, users, segments, partitions, relay
 * groups, access areas and geo devices, and adding, updating, moving and deleting users and
 * groups, plus applying and saving the whole system. Each operation that takes a connectionId
 * checks it with CommonStorage before touching the model, and rejected calls get an empty list,
 * null or an Error result. Edits fetch an engine command by GUID from the device factory, set
 * SilentMode, run it through the programmer and translate the command result into an Api result.
 * Apply and save go through lazily created throttling call inhibitors, while the volatile inApplay
 * flag and the saveMre event coordinate them with each other and with the edit methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telvanor.StreletzIntegral.Api.Types;
using Telvanor.StreletzIntegral.Api.Types.CommadResults;
using Core;
using Core.Commands;
using Core.Commands.Params;
using Core.Commands.Params.Web;
using Core.Common;
using Core.SApi;
using Core.SApi.Threading;
using Core.tree;
using Engine;
using Engine.Commands;
using Engine.Commands.Export.XmlExport;
using log4net;
using SignalRWindowsService.Common;

namespace SignalRWindowsService.HubProxies
{
    /// <summary>
    /// Kept as a lazily created singleton; FinalizeInstance disposes it and clears the static
    /// reference, so the next Instance access builds a fresh object with new inhibitors and a new
    /// event.
    /// </summary>
    internal class ConfiguratorHubProxy : IDisposable
    {
        #region Задействованные команды
        /// <summary>
        /// Command identifiers looked up through GetDevFactory().GetCommand; each mutating method
        /// picks one of these, and the delete GUID serves both user and group removal.
        /// </summary>
        private readonly Guid addUserCommandGuid = new Guid("{07E7B9D5-6338-4499-B410-129045C967CF}");
        private readonly Guid updateUserCommandGuid = new Guid("{A1146F2B-1D29-463E-8EDD-81E44B12C077}");
        private readonly Guid updateUserGroupCommandGuid = new Guid("{9D7D95FE-BD97-4259-953E-1B319076CB9B}");
        private readonly Guid addSysUserGroupCommandGuid = new Guid("{1EA523F0-793C-4D77-A1D9-B3FDC94F792E}");
        /// <summary>
        /// Apply is the only command taken from the engine's own ApplySystem.CommandID instead of a
        /// literal, and the same value is reported back as CommandGuid in the apply callbacks.
        /// </summary>
        private readonly Guid applySystemCommandGuid = Engine.Commands.ApplySystem.CommandID;
        private readonly Guid deleteCommandGuid = new Guid("{B30D926B-34D8-4251-9593-F746170220B5}");
        private readonly Guid moveCommandGuid = new Guid("{420DE18D-AC0D-4FC8-BD59-EF46BD4ABA94}");
        private readonly Guid addUserGroupCommandGuid = new Guid("{632EBA7D-BC36-4672-9382-97CAD5A7D8F0}");
        #endregion
        /// <summary>
        /// Set for the whole duration of InternalApplySystem on a pool thread and read from hub
        /// threads, hence volatile; while true, DeleteUser, MoveUser, UpdateUser, AddSysUserGroup,
        /// DeleteGroup, UpdateUserGroup, AddSegmentGroup and SaveSystem return without running a
        /// command.
        /// </summary>
        private volatile bool inApplay;
        /// <summary>
        /// Static backing field for Instance; only Instance creates it and only FinalizeInstance
        /// clears it.
        /// </summary>
        private static ConfiguratorHubProxy instance;
        /// <summary>
        /// Guards the lazy creation of both inhibitors so concurrent first calls end up sharing one
        /// inhibitor object each.
        /// </summary>
        private readonly object syncObject = new object();
        /// <summary>
        /// Signaled when no save is running: InternalSaveSystem resets it before the background
        /// save and sets it in its finally block, InternalApplySystem waits on it before applying,
        /// and InternalSaveSystemSync blocks on it to return the save outcome.
        /// </summary>
        private readonly ManualResetEvent saveMre;

        /// <summary>
        /// Inhibitor wrapping InternalApplySystem; ApplySystem hands every client token to it
        /// rather than calling the apply directly.
        /// </summary>
        private CallInhibitor<Action<Guid>> applayInhibitor;
        /// <summary>
        /// Inhibitor wrapping InternalSaveSystem; the argument it forwards is the callback that
        /// receives the save's waitReason.
        /// </summary>
        private CallInhibitor<Action<Action<bool>>> saveInhibitor;

        /// <summary>
        /// Set by Dispose(bool) on both paths; it stops a second disposing call from disposing the
        /// event and inhibitors again.
        /// </summary>
        private volatile bool disposed;

        private ConfiguratorHubProxy()
        {
            // Created in the signaled state so an apply issued before any save does not wait, and
            // a first synchronous save blocks only once the save resets it.
            saveMre = new ManualResetEvent(true);
        }

        /// <summary>
        /// Creates the instance on first access with a null-coalescing assignment; the getter takes
        /// no lock.
        /// </summary>
        public static ConfiguratorHubProxy Instance => instance ?? (instance = new ConfiguratorHubProxy());

        /// <summary>
        /// Disposes the current singleton through SafeDispose and drops the reference, so later
        /// Instance access yields a new object.
        /// </summary>
        public static void FinalizeInstance()
        {
            instance.SafeDispose();
            instance = null;
        }

        private CallInhibitor<Action<Guid>> ApplayInhibitor
        {
            get
            {
                lock (syncObject)
                {
                    // Built on first use with InhibitorMethods.Throttle, InternalApplySystem as
                    // the target and 60000 as its last argument; later calls return the same
                    // inhibitor until the instance is disposed.
                    return applayInhibitor ?? (applayInhibitor = new CallInhibitor<Action<Guid>>(InhibitorMethods.Throttle,
                        InternalApplySystem, null, 60000));
                }
            }
        }

        private CallInhibitor<Action<Action<bool>>> SaveInhibitor
        {
            get
            {
                lock (syncObject)
                {
                    // Same lazy pattern as ApplayInhibitor, throttling calls to InternalSaveSystem
                    // with the same 60000 argument.
                    return saveInhibitor ?? (saveInhibitor = new CallInhibitor<Action<Action<bool>>>(InhibitorMethods.Throttle,
                        InternalSaveSystem, null, 60000));
                }
            }
        }

        /// <summary>
        /// Asks ApplicationManager for the data controller on every access instead of caching it,
        /// so each use reads whatever controller the application currently holds.
        /// </summary>
        private DataController Dc => ApplicationManager.Instance.GetDataController();

        /// <summary>
        /// Ключ
        /// Описание
        /// </summary>
        public List<ExportedKeyInfo> GetConfigurationTypes(String connectionId)
        {
            // Starts as an empty list, so an unauthenticated caller or a failing export both
            // receive an empty result rather than null.
            var result = new List<ExportedKeyInfo>();
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetConfigurationTypes(): Предъявлен неверный идентификатор соединения (connectionId).");
                return result;
            }

            try
            {
                // Reads the export key table and turns each DataRow into a key/description pair;
                // column 0 is parsed as an int and column 1 is taken as text.
                var exportTypesInfo = ExportCommand.GetExportedKeysTable()
                    .Rows
                    .OfType<DataRow>()
                    .Select(row =>
                    {
                        // A key that does not parse becomes -1: a cell holding "12" gives Key 12,
                        // while "abc" or an empty cell gives Key -1, so -1 marks an unreadable
                        // key.
                        return new ExportedKeyInfo
                        {
                            Key = int.TryParse(row[0].ToString(), out var value) ? value : -1,
                            Description = row[1].ToString()
                        };
                    });

                // The Select is deferred, so rows are actually read and parsed here; a failure
                // while enumerating is caught below and leaves the list with the items added so
                // far.
                result.AddRange(exportTypesInfo);
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetConfigurationTypes(): ", e);
            }

            return result;
        }

        /// <summary>
        /// Формат: XML
        /// </summary>
        public string GetXmlConfiguration(String connectionId)
        {
            // Returned unchanged when the connection is rejected or the export throws, so callers
            // see an empty string rather than null.
            var xml = String.Empty;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetXmlConfiguration(): Предъявлен неверный идентификатор соединения (connectionId).");
                return xml;
            }

            try
            {
                // Exports the configuration of every system node at once by collecting all system
                // GUIDs and returns the resulting document's InnerXml.
                xml = ExportCommand.GetXmlConfiguration(Dc.GetSystemTreeNodes().Select(node => node.Guid).ToArray(), 1).InnerXml;
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetXmlConfiguration(): ", e);
            }

            return xml;
        }

        /// <summary>
        /// Метод удаляет пользователя, ВНИМАНИЕ !!! Не асинхронный метод
        /// </summary>
        public ApiBaseCommandResult DeleteUser(String connectionId, Guid commandToken, Guid userGuid)
        {
            // Defaults to Error so every early return below only has to fill in the message and
            // code.
            var resultValue = new ApiBaseCommandResult { Result = CommandResultEnum.Error };
            // The busy check comes before authentication, so during an apply even a caller with a
            // bad connection id receives SystemBusy.
            if (inApplay)
            {
                log.Error("ConfiguratorHub.DeleteUser(): Система занята, повторите попытку позже");
                resultValue.ErrorMessage = "Система занята, повторите попытку позже";
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.SystemBusy;
                return resultValue;
            }
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.DeleteUser(): Предъявлен неверный идентификатор соединения (connectionId)");
                resultValue.ErrorMessage = "Предъявлен неверный идентификатор соединения (connectionId)";
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.IncorrectConnectionId;
                return resultValue;
            }
            try
            {
                bool result;
                // Resolves the logged-in user of this connection to a system user node; that
                // node's Guid is what GetCommandEnabled checks permissions against.
                var authenticatedUserNode = Dc.GetSysUser(CommonStorage.GetLoggedUser(connectionId));
                // No type check on the target node here, so any node found for userGuid continues
                // into the number checks below.
                var userNode = Dc.GetNode(this, userGuid);
                if (authenticatedUserNode == null || userNode == null)
                {
                    log.Error("ConfiguratorHub.DeleteUser(): Вход не выполнен или пользователь не найден.");
                    resultValue.ErrorMessage = "Вход не выполнен или пользователь не найден.";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.NotAuthenticated;
                    return resultValue;
                }
                // Number 2047 is refused as the main system user, so for example a node with
                // Number 2047 returns TryingDeleteSystemUserRoot before any command is fetched.
                if (userNode.Info.Number == 2047)
                {
                    log.Error("ConfiguratorHub.DeleteUser(): Попытка удаления главного пользователя системы (2047).");
                    resultValue.ErrorMessage = "Попытка удаления главного пользователя системы (2047).";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.TryingDeleteSystemUserRoot;
                    return resultValue;
                }
                // Number 0 is refused separately as the segment main user, with its own
                // TryingDeleteSegmentUserRoot code.
                if (userNode.Info.Number == 0)
                {
                    log.Error("ConfiguratorHub.DeleteUser(): Попытка удаления пользователя сегмента (0).");
                    resultValue.ErrorMessage = "Попытка удаления главного пользователя сегмента (0).";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.TryingDeleteSegmentUserRoot;
                    return resultValue;
                }
                var deleteCommand = ApplicationManager.Instance.GetDevFactory().GetCommand(deleteCommandGuid);
                // Permission check for the delete command on this user's Info for the
                // authenticated user; a false answer returns DeleteCommandForbidden without
                // running anything.
                if (!ApplicationManager.Instance.GetDevFactory().GetCommandEnabled(deleteCommandGuid, userNode.Info, 5, authenticatedUserNode.Guid))
                {
                    log.Error("ConfiguratorHub.DeleteUser(): Исполнение команды заблокировано.");
                    resultValue.ErrorMessage = "Исполнение команды заблокировано.";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.DeleteCommandForbidden;
                    return resultValue;
                }
                // SilentMode is set on the command before Run so the engine runs it with that mode
                // for this hub call.
                deleteCommand.SilentMode = true;
                // Run's bool return is the only outcome used here; no command result object is
                // read for delete.
                result = ApplicationManager.Instance.GetProgrammer().Run(deleteCommand, userGuid, new BaseParams());
                // The three fields are derived from the same flag: true gives Success, code 0 and
                // "Успех", false gives Error with DeleteUserFailureCoreStage.
                resultValue.Result = result ? CommandResultEnum.Success : CommandResultEnum.Error;
                resultValue.ErrorCode = result ? 0 : (int)ConfiguratorHubErrors.DeleteUserFailureCoreStage;
                resultValue.ErrorMessage = result ? "Успех" : "Ошибка удаления пользователя, возникшая на стороне ядра";
            }
            catch (Exception e)
            {
                // Any exception, including from the data controller lookups, is logged and
                // returned as UnknownError with the exception message.
                log.Error("ConfiguratorHub.DeleteUser():", e);
                resultValue.ErrorMessage = e.Message;
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.UnknownError;
                resultValue.Result = CommandResultEnum.Error;
            }
            return resultValue;
        }

        /// <summary>
        /// Метод перемещает пользователя в указанную группу, ВНИМАНИЕ !!! Не асинхронный метод
        /// </summary>
        public ApiBaseCommandResult MoveUser(String connectionId, Guid commandToken, Guid userGuid, Guid newUserGroupGuid)
        {
            // Follows the same order as DeleteUser: busy check, then connection id, then node
            // lookups inside the try block.
            var resultValue = new ApiBaseCommandResult { Result = CommandResultEnum.Error };
            if (inApplay)
            {
                log.Error("ConfiguratorHub.MoveUser(): Система занята, повторите попытку позже");
                resultValue.ErrorMessage = "Система занята, повторите попытку позже";
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.SystemBusy;
                return resultValue;
            }
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.MoveUser(): Предъявлен неверный идентификатор соединения (connectionId)");
                resultValue.ErrorMessage = "Предъявлен неверный идентификатор соединения (connectionId)";
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.IncorrectConnectionId;
                return resultValue;
            }
            try
            {
                bool result;
                var authenticatedUserNode = Dc.GetSysUser(CommonStorage.GetLoggedUser(connectionId));
                // Cast to HWUserTreeNode, so a GUID that resolves to any other node type yields
                // null and is reported as not authenticated or not found.
                var userNode = Dc.GetNode(this, userGuid) as HWUserTreeNode;
                if (authenticatedUserNode == null || userNode == null)
                {
                    log.Error("ConfiguratorHub.MoveUser(): Вход не выполнен или пользователь не найден.");
                    resultValue.ErrorMessage = "Вход не выполнен или пользователь не найден.";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.NotAuthenticated;
                    return resultValue;
                }
                // Both the system main user (2047) and the segment main user (0) are refused with
                // one message; both cases return the TryingDeleteSystemUserRoot code.
                if (userNode.Info.Number == 2047 || userNode.Info.Number == 0)
                {
                    log.Error("ConfiguratorHub.MoveUser(): Попытка перемещения главного пользователя системы (2047), или Сегмента (0).");
                    resultValue.ErrorMessage = "Попытка перемещения главного пользователя системы (2047), или Сегмента (0).";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.TryingDeleteSystemUserRoot;
                    return resultValue;
                }

                // The user's current parent is taken as its group; a user with no parent cannot be
                // moved and gets UnknownError.
                var currentGroupParent = userNode.Parent;
                if (currentGroupParent == null)
                {
                    log.Error("ConfiguratorHub.MoveUser(): Пользователь не принадлежит ни одной из групп, или группа не найдена.");
                    resultValue.ErrorMessage = "Пользователь не принадлежит ни одной из групп, или группа не найдена.";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.UnknownError;
                    return resultValue;
                }
                var newUserGroupNode = Dc.GetNode(this, newUserGroupGuid);
                if (newUserGroupNode == null)
                {
                    log.Error("ConfiguratorHub.MoveUser(): Целевая группа пользователей не найдена.");
                    resultValue.ErrorMessage = "Целевая группа пользователей не найдена.";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.UnknownError;
                    return resultValue;
                }
                // Compares runtime types of the current and the target group: moving from a group
                // of one node type into a group of another type is refused, so a user can only
                // change groups within the same kind of group.
                if (currentGroupParent.GetType() != newUserGroupNode.GetType())
                {
                    log.Error("ConfiguratorHub.MoveUser(): Попытка перемещения Системного пользователя в Сегментную группу пользователей, или наоборот.");
                    resultValue.ErrorMessage = "Попытка перемещения Системного пользователя в Сегментную группу пользователей, или наоборот.";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.TryingDeleteSegmentUserRoot;
                    return resultValue;
                }
                // The move command is enabled or disabled per user node, checked for the
                // authenticated user before it runs.
                var moveCommand = ApplicationManager.Instance.GetDevFactory().GetCommand(moveCommandGuid);
                if (!ApplicationManager.Instance.GetDevFactory().GetCommandEnabled(moveCommandGuid, userNode.Info,
                        5, authenticatedUserNode.Guid))
                {
                    log.Error("ConfiguratorHub.MoveUser(): Исполнение команды заблокировано.");
                    resultValue.ErrorMessage = "Исполнение команды заблокировано.";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.DeleteCommandForbidden;
                    return resultValue;
                }
                moveCommand.SilentMode = true;
                // The target group travels in MoveUserParams while the user GUID is the command's
                // target; the second parameter is passed as null.
                result = ApplicationManager.Instance.GetProgrammer().Run(moveCommand, userGuid, new MoveUserParams(newUserGroupGuid, null));
                resultValue.Result = result ? CommandResultEnum.Success : CommandResultEnum.Error;
                resultValue.ErrorCode = result ? 0 : (int)ConfiguratorHubErrors.DeleteUserFailureCoreStage;
                resultValue.ErrorMessage = result ? "Успех" : "Ошибка удаления пользователя, возникшая на стороне ядра";
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.MoveUser():", e);
                resultValue.ErrorMessage = e.Message;
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.UnknownError;
                resultValue.Result = CommandResultEnum.Error;
            }
            return resultValue;
        }

        public ApiAddCommandResult AddUser(String connectionId, Guid commandToken, Guid userGroupGuid, UserInfo userInfo)
        {
            // AddedNodes starts as an empty list so callers never receive a null list, even on
            // early rejection.
            var resultValue = new ApiAddCommandResult
            {
                Result = CommandResultEnum.Error,
                AddedNodes = new List<ApiAddCommandResultItem>()
            };

            // A null userInfo is rejected before authentication, with only a message and the
            // default error code.
            if (userInfo == null)
            {
                log.Error("ConfiguratorHub.AddUser(): Не определён описатель Пользователя (userInfo == null).");
                resultValue.ErrorMessage = "Не определён описатель Пользователя (userInfo == null).";
                return resultValue;
            }
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.AddUser(): Предъявлен неверный идентификатор соединения (connectionId).");
                resultValue.ErrorMessage = "Предъявлен неверный идентификатор соединения (connectionId).";
                return resultValue;
            }
            try
            {
                var addCommand = ApplicationManager.Instance.GetDevFactory().GetCommand(addUserCommandGuid);
                addCommand.SilentMode = true;
                // The group GUID is both the command target and part of AddUserParams; the last
                // argument is whether the requested Number is non-negative, so Number -1 passes
                // false and Number 5 passes true.
                ApplicationManager.Instance.GetProgrammer().Run(addCommand, userGroupGuid,
                    new AddUserParams("Пользователь",
                        userGroupGuid,
                        Utilities.ConvertUserInfo(userInfo),
                        userInfo.Number >= 0));
                // Run's return value is ignored; the outcome is read from the command's own
                // result, and if that is not an AddCommandResult the method returns Error without
                // a message.
                var addUserResult = addCommand.GetResult() as AddCommandResult;
                if (addUserResult != null)
                {
                    var state = addUserResult.GetState();
                    // Only the Success state counts; any other state is reported as Error with the
                    // command's error code and a message naming the requested number.
                    resultValue.Result = state == CommandResultState.Success ? CommandResultEnum.Success : CommandResultEnum.Error;
                    if (resultValue.Result == CommandResultEnum.Success)
                    {
                        resultValue.AddedNodes = addUserResult.GetAddedNodes()
                            .Select(item => new ApiAddCommandResultItem
                            {
                                NodeGuid = item.NodeGuid,
                                NodeNumber = item.NodeNumber
                            }).ToList();
                    }
                    else
                    {
                        // Reset explicitly so a failed add always reports an empty list rather
                        // than whatever partial nodes the command might have recorded.
                        resultValue.AddedNodes = new List<ApiAddCommandResultItem>();
                        resultValue.ErrorCode = addUserResult.GetErrorCode();
                        resultValue.ErrorMessage = $"Unable to add user with number {userInfo.Number}";
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.AddUser(): ", e);
                resultValue.ErrorMessage = e.Message;
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.TryingDeleteSystemUserRoot;
                resultValue.Result = CommandResultEnum.Error;
            }

            return resultValue;
        }

        public ApiBaseCommandResult UpdateUser(String connectionId, Guid commandToken, UserInfo userInfo)
        {
            var resultValue = new ApiBaseCommandResult
            {
                Result = CommandResultEnum.Error
            };

            if (userInfo == null)
            {
                log.Error("ConfiguratorHub.UpdateUser(): Не определён описатель Пользователя (userInfo == null).");
                resultValue.ErrorMessage = "Не определён описатель Пользователя (userInfo == null).";
                return resultValue;
            }
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.UpdateUser(): Предъявлен неверный идентификатор соединения (connectionId).");
                resultValue.ErrorMessage = "Предъявлен неверный идентификатор соединения (connectionId).";
                return resultValue;
            }
            // While an apply runs, the update is skipped and the default Error result goes back
            // with no message or code.
            if (inApplay == true)
            {
                return resultValue;
            }
            try
            {
                var updateCommand = ApplicationManager.Instance.GetDevFactory().GetCommand(updateUserCommandGuid);
                updateCommand.SilentMode = true;
                // The user is addressed by userInfo.ObjectGuid, and the converted user description
                // is passed as UpdateUserParams.
                ApplicationManager.Instance.GetProgrammer().Run(updateCommand, userInfo.ObjectGuid,
                    new UpdateUserParams(Utilities.ConvertUserInfo(userInfo)));
                // Outcome is read from the command result rather than from Run's return value.
                var res = updateCommand.GetResult();
                var ok = res.GetState() == CommandResultState.Success;
                resultValue.Result = ok ? CommandResultEnum.Success : CommandResultEnum.Error;
                if (!ok)
                {
                    // Error details come only from an ExtendedCommandResult whose first command
                    // message carries an ExceptionUpdateUserGroup; in every other failure case the
                    // result stays Error with no code or message.
                    var exres = res as ExtendedCommandResult;
                    if (exres != null && exres.GetCommandMessages().Any())
                    {
                        var ex = exres.GetCommandMessages().ToArray()[0].Exception as ExceptionUpdateUserGroup;
                        if (ex != null)
                        {
                            resultValue.ErrorCode = ex.ErrorCode;
                            resultValue.ErrorMessage = exres.GetCommandMessages()
                                .ToArray()[0].Message;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions map to UnknownError and carry the exception text back to the client.
                log.Error("ConfiguratorHub.UpdateUser(): ", e);
                resultValue.Result = CommandResultEnum.Error;
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.UnknownError;
                resultValue.ErrorMessage = e.Message;
            }

            return resultValue;
        }

        public IEnumerable<UserGroupInfo> GetSysUserGroups(String connectionId, Guid systemGuid = default(Guid))
        {
            List<UserGroupInfo> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetSysUserGroups(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }
            try
            {
                // Guid.Empty selects the first system node; any other GUID is looked up and cast
                // to SystemTreeNode, which gives null for a node of another type.
                var system = systemGuid == Guid.Empty ? Dc
                    .GetSystemTreeNodes()
                    .FirstOrDefault()
                    : Dc.GetNode(this, systemGuid) as SystemTreeNode;

                // Converted to API group infos; on an exception the still-null result is returned,
                // so callers see null for both rejection and failure.
                result = Dc.GetSysUserGroups(system).GetUserGroupApiInfos();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetSysUserGroups(): ", e);
                return result;
            }

            return result;
        }

        public IEnumerable<UserInfo> GetSysUsers(String connectionId, Guid groupGuid)
        {
            List<UserInfo> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetSysUsers(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }
            try
            {
                // Reads the system users of the given group and converts them to UserInfo objects.
                result = Dc.GetSysUsers(this, groupGuid).GetUserInfos();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetSysUsers(): ", e);
                return result;
            }

            return result;
        }

        public ApiAddCommandResult AddSysUserGroup(String connectionId, Guid commandToken, UserGroupInfo userGroupInfo)
        {
            var resultValue = new ApiAddCommandResult
            {
                Result = CommandResultEnum.Error,
                AddedNodes = new List<ApiAddCommandResultItem>()
            };
            // Unlike DeleteUser, authentication is checked here before the busy flag, and rejected
            // calls return without a message.
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.AddSysUserGroup(): Предъявлен неверный идентификатор соединения (connectionId).");
                return resultValue;
            }
            // Runs outside the try block, so an exception from the data controller here reaches
            // the caller instead of becoming an Error result.
            ICollection<SystemTreeNode> systems = Dc.GetSystemTreeNodes();
            // Only a single-system configuration is supported: with two or more systems the add is
            // refused, since the group's owner system cannot be picked unambiguously.
            if (systems.Count > 1)
            {
                log.Error("Операция добавления сегментов не предусмотрена на конфигурации с несколькими системами");
                return resultValue;
            }

            // Takes the GUID of the only system, using Guid.Empty as the fallback that the next
            // check treats as no system found.
            Guid systemGuid = systems.FirstOrDefault().Return(node => node.Guid, Guid.Empty);
            if (systemGuid.Equals(Guid.Empty))
            {
                log.Error("ConfiguratorHub.AddSysUserGroup(): Не удалось определить Guid Системы.");
                return resultValue;
            }
            if (inApplay == true)
            {
                return resultValue;
            }
            try
            {
                var addCommand = ApplicationManager.Instance.GetDevFactory().GetCommand(addSysUserGroupCommandGuid);
                addCommand.SilentMode = true;
                // The system GUID is both the command target and the owner in AddUserGroupParams,
                // and the group description is converted as a system user group.
                ApplicationManager.Instance.GetProgrammer().Run(
                    addCommand,
                    systemGuid,
                    new AddUserGroupParams("Группа системных пользователей",
                    systemGuid,
                    Utilities.ConvertSysUserGroupInfo(userGroupInfo)));
                // Added nodes are copied whenever the result is an AddCommandResult, even when its
                // state is not Success, while Result becomes Success only for the Success state.
                var addGroupResult = addCommand.GetResult() as AddCommandResult;
                if (addGroupResult != null)
                {
                    if (addGroupResult.GetState() == CommandResultState.Success)
                    {
                        resultValue.Result = CommandResultEnum.Success;
                    }

                    resultValue.AddedNodes = addGroupResult.GetAddedNodes()
                        .Select(item => new ApiAddCommandResultItem
                        {
                            NodeGuid = item.NodeGuid,
                            NodeNumber = item.NodeNumber
                        }).ToList();
                }
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.AddSysUserGroup(): ", e);
                resultValue.Result = CommandResultEnum.Error;
            }

            return resultValue;
        }

        public ApiBaseCommandResult DeleteGroup(String connectionId, Guid commandToken, Guid groupGuid)
        {
            var resultValue = new ApiBaseCommandResult { Result = CommandResultEnum.Error };
            if (inApplay == true)
            {
                log.Error("ConfiguratorHub.DeleteGroup(): Система занята, повторите попытку позже");
                resultValue.ErrorMessage = "Система занята, повторите попытку позже";
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.SystemBusy;
                return resultValue;
            }
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.DeleteGroup(): Предъявлен неверный идентификатор соединения (connectionId).");
                resultValue.ErrorMessage = "Предъявлен неверный идентификатор соединения (connectionId)";
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.IncorrectConnectionId;
                return resultValue;
            }
            // This lookup sits outside the try block, so an exception from it reaches the caller
            // rather than becoming UnknownError.
            var groupNode = Dc.GetNode(this, groupGuid);
            if (groupNode == null)
            {
                log.Error("ConfiguratorHub.DeleteGroup(): В модели нет группы пользователей с предъявленным идентификатором.");
                resultValue.ErrorMessage = "В модели нет группы пользователей с предъявленным идентификатором";
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.INodeNotFound;
                return resultValue;
            }
            try
            {
                // Logged-in user is resolved inside the try block; without one the deletion stops
                // with NotAuthenticated.
                var authenticatedUserNode = Dc.GetSysUser(CommonStorage.GetLoggedUser(connectionId));
                if (authenticatedUserNode == null)
                {
                    log.Error("ConfiguratorHub.DeleteGroup(): Вход не выполнен.");
                    resultValue.ErrorMessage = "Вход не выполнен";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.NotAuthenticated;
                    return resultValue;
                }

                // First searches the system user groups of the node's system for this GUID; if it
                // is not one of them, the hardware user group lookup below is tried.
                var node = Dc.GetSysUserGroups(groupNode.System, new[] { groupGuid }).FirstOrDefault();
                if (node == null)
                {
                    // Hardware user group fallback; a GUID that is neither kind of group returns
                    // INodeNotFound.
                    node = Dc.GeHWtUserGroup(groupGuid);
                    if (node == null)
                    {
                        log.Error("ConfiguratorHub.DeleteGroup(): Группа пользователей не найдена.");
                        resultValue.ErrorMessage = "Группа пользователей не найдена";
                        resultValue.ErrorCode = (int)ConfiguratorHubErrors.INodeNotFound;
                        return resultValue;
                    }

                    // Hardware user group number 1 is refused with the segment code, returning
                    // before the shared check below.
                    if (node.Info.Number == 1)
                    {
                        log.Error("ConfiguratorHub.DeleteGroup(): Попытка удаления группы пользователей сегмента с номером 1.");
                        resultValue.ErrorMessage = "Попытка удаления группы пользователей сегмента с номером 1";
                        resultValue.ErrorCode = (int)ConfiguratorHubErrors.TryingDeleteSegmentUserRoot;
                        return resultValue;
                    }
                }

                // Reached for system groups and for hardware groups other than number 1, so here
                // number 1 can only be a system group and gets the system code.
                if (node.Info.Number == 1)
                {
                    log.Error("ConfiguratorHub.DeleteGroup(): Попытка удаления группы пользователей системы с номером 1.");
                    resultValue.ErrorMessage = "Попытка удаления группы пользователей системы с номером 1";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.TryingDeleteSystemUserRoot;
                    return resultValue;
                }

                var deleteCommand = ApplicationManager.Instance.GetDevFactory().GetCommand(deleteCommandGuid);
                deleteCommand.SilentMode = true;
                // SilentMode is set before the permission check here; a forbidden command still
                // returns without running.
                if (!ApplicationManager.Instance.GetDevFactory().GetCommandEnabled(deleteCommandGuid, node.Info,
                        5, authenticatedUserNode.Guid))
                {
                    log.Error("ConfiguratorHub.DeleteGroup(): Исполнение команды заблокировано.");
                    resultValue.ErrorMessage = "Исполнение команды заблокировано";
                    resultValue.ErrorCode = (int)ConfiguratorHubErrors.DeleteCommandForbidden;
                    return resultValue;
                }
                // Deletes by the group GUID with empty BaseParams; the outcome mapping matches
                // DeleteUser but with a group-specific message.
                var result = ApplicationManager.Instance.GetProgrammer().Run(deleteCommand, groupGuid, new BaseParams());
                resultValue.Result = result ? CommandResultEnum.Success : CommandResultEnum.Error;
                resultValue.ErrorCode = result ? 0 : (int)ConfiguratorHubErrors.DeleteUserFailureCoreStage;
                resultValue.ErrorMessage = result ? "Успех" : "Ошибка удаления группы пользователей, возникшая на стороне ядра";
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.DeleteGroup():", e);
                resultValue.ErrorMessage = e.Message;
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.UnknownError;
                resultValue.Result = CommandResultEnum.Error;
            }
            return resultValue;
        }

        public ApiBaseCommandResult UpdateUserGroup(String connectionId, Guid commandToken, UserGroupInfo userGroupInfo)
        {
            var resultValue = new ApiBaseCommandResult
            {
                Result = CommandResultEnum.Error
            };

            if (userGroupInfo == null)
            {
                log.Error("ConfiguratorHub.UpdateUserGroup(): Не определён описатель Группы пользователей (userGroupGuid == null).");
                resultValue.ErrorMessage = "Не определён описатель Пользователя (userInfo == null).";
                return resultValue;
            }
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.UpdateUserGroup(): Предъявлен неверный идентификатор соединения (connectionId).");
                resultValue.ErrorMessage = "Предъявлен неверный идентификатор соединения (connectionId).";
                return resultValue;
            }
            if (inApplay == true)
            {
                return resultValue;
            }

            // Trims the description to at most 16 characters on the caller's object: a
            // 20-character description keeps its first 16, and a null description becomes an empty
            // string.
            userGroupInfo.Description = new string((userGroupInfo.Description ?? string.Empty).Take(16).ToArray());

            try
            {
                var updateCommand = ApplicationManager.Instance.GetDevFactory().GetCommand(updateUserGroupCommandGuid);
                updateCommand.SilentMode = true;

                // Chooses the converter from the stored node type: a SYSUserGroupTreeNode gets the
                // system group conversion, any other or missing node the segment group conversion.
                var userGroup = Dc.GetNode(this, userGroupInfo.ObjectGuid) as SYSUserGroupTreeNode != null
                    ? Utilities.ConvertSysUserGroupInfo(userGroupInfo)
                    : Utilities.ConvertUserGroupInfo(userGroupInfo);

                ApplicationManager.Instance.GetProgrammer().Run(updateCommand, userGroupInfo.ObjectGuid,
                    new UpdateUserGroupParams(userGroup));
                // The outcome is read from the command result; failure details are extracted the
                // same way as in UpdateUser.
                var res = updateCommand.GetResult();
                var ok = res.GetState() == CommandResultState.Success;
                resultValue.Result = ok ? CommandResultEnum.Success : CommandResultEnum.Error;

                if (!ok)
                {
                    var exres = res as ExtendedCommandResult;
                    if (exres != null && exres.GetCommandMessages().Any())
                    {
                        var ex = exres.GetCommandMessages().ToArray()[0].Exception as ExceptionUpdateUserGroup;
                        if (ex != null)
                        {
                            resultValue.ErrorCode = ex.ErrorCode;
                            resultValue.ErrorMessage = exres.GetCommandMessages()
                                .ToArray()[0].Message;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.UpdateUserGroup(): ", e);
                resultValue.Result = CommandResultEnum.Error;
                resultValue.ErrorCode = (int)ConfiguratorHubErrors.UnknownError;
                // Unlike UpdateUser, an exception here returns a fixed generic message rather than
                // the exception text.
                resultValue.ErrorMessage = "Ошибка.";
            }

            return resultValue;
        }

        /// <summary>
        /// Сегменты
        /// </summary>
        public IEnumerable<Info> GetSegments(String connectionId)
        {
            List<Info> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetSegments(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }

            try
            {
                // Maps each segment to an Info with its custom name as Description and number and
                // GUID copied, while Icon and Name are left empty.
                result = Dc.GetSegments(this).Select(node => new Info
                {
                    Description = node.CustomName,
                    Icon = "",
                    Number = node.Info.Number,
                    Name = "",
                    ObjectGuid = node.Guid
                }).ToList();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetSegments(): ", e);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Группы пользователей
        /// </summary>
        public IEnumerable<UserGroupInfo> GetSegmentUserGroups(String connectionId, Guid segmentGuid)
        {
            List<UserGroupInfo> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetSegmentUserGroups(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }

            try
            {
                // Groups of the given segment are looked up by its GUID and converted to API group
                // infos; null comes back on rejection or exception.
                result = Dc.GetUserGroups(segmentGuid).GetUserGroupApiInfos();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetSegmentUserGroups(): ", e);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Все пользователи сегмента
        /// </summary>
        public IEnumerable<UserInfo> GetSegmentUsers(String connectionId, Guid groupGuid)
        {
            List<UserInfo> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetSegmentUsers(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }
            try
            {
                // Users are selected by their group GUID rather than by segment, even though the
                // method serves segment users.
                result = Dc.GetSegmentUsersByGroup(groupGuid).GetUserInfos();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetSegmentUsers(): ", e);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Указывается сегмент, в который добавляется группа
        /// </summary>
        public ApiAddCommandResult AddSegmentGroup(String connectionId, Guid commandToken, Guid segmentGuid, UserGroupInfo userGroupInfo)
        {
            var resultValue = new ApiAddCommandResult
            {
                Result = CommandResultEnum.Error,
                AddedNodes = new List<ApiAddCommandResultItem>()
            };
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.AddSegmentGroup(): Предъявлен неверный идентификатор соединения (connectionId).");
                return resultValue;
            }
            if (inApplay == true)
            {
                return resultValue;
            }
            try
            {
                var addCommand = ApplicationManager.Instance.GetDevFactory().GetCommand(addUserGroupCommandGuid);
                addCommand.SilentMode = true;
                ApplicationManager.Instance.GetProgrammer().Run(
                    addCommand,
                    segmentGuid,
                    new AddUserGroupParams("Группа пользователей",
                    segmentGuid,
                    Utilities.ConvertUserGroupInfo(userGroupInfo)));
                var addGroupResult = addCommand.GetResult() as AddCommandResult;
                if (addGroupResult != null)
                {
                    if (addGroupResult.GetState() == CommandResultState.Success)
                    {
                        resultValue.Result = CommandResultEnum.Success;
                    }

                    resultValue.AddedNodes = addGroupResult.GetAddedNodes()
                        .Select(item => new ApiAddCommandResultItem
                        {
                            NodeGuid = item.NodeGuid,
                            NodeNumber = item.NodeNumber
                        }).ToList();
                }
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.AddSegmentGroup(): ", e);
                resultValue.Result = CommandResultEnum.Error;
            }

            return resultValue;
        }

        /// <summary>
        /// ЛОН Участки
        /// </summary>
        public IEnumerable<Info> GetPartitions(String connectionId, Guid segmentGuid)
        {
            List<Info> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetPartitions(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }
            try
            {
                // A GUID that is not a segment node returns null, the same value as an
                // unauthenticated call.
                var segment = Dc.GetNode(this, segmentGuid) as SegmentTreeNode;
                if (segment == null)
                {
                    log.Error("ConfiguratorHub.GetPartitions(): Предъявлен неверный идентификатор сегмента.");
                    return null;
                }

                // Partitions of the resolved segment are converted to Info objects through
                // CreateInfos.
                result = Dc.GetLonPartitions(segment).CreateInfos();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetPartitions(): ", e);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Указывается сегмент, в котором необходимо производить выборку
        /// </summary>
        public IEnumerable<Info> GetRelayGroups(String connectionId, Guid segmentGuid)
        {
            List<Info> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetRelayGroups(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }

            try
            {
                // Relay groups are looked up directly by segment GUID without first checking that
                // the GUID is a segment.
                result = Dc.GetRelayGroupsBySegment(segmentGuid).CreateInfos();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetRelayGroups(): ", e);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Зоны доступа
        /// </summary>
        public IEnumerable<Info> GetAccessAreas(String connectionId)
        {
            List<Info> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetAccessAreas(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }

            try
            {
                // Access areas of the whole model, converted to Info objects.
                result = Dc.GetAccessAreas(this).CreateInfos();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetAccessAreas(): ", e);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Все ГУ
        /// </summary>
        public IEnumerable<Info> GetGeoDevices(String connectionId)
        {
            List<Info> result = null;
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.GetGeoDevices(): Предъявлен неверный идентификатор соединения (connectionId).");
                return null;
            }
            // Geo devices come back as GUIDs, are resolved to nodes, wrapped as base infos and
            // reduced to their Info parts.
            try
            {
                //получить ноды
                result = Utilities.CreateBaseInfos(Dc.GetAllGeoDevices().Select(guid => Dc.GetNode(this, guid)).ToArray()).Select(node => node.Info).ToList();
            }
            catch (Exception e)
            {
                log.Error("ConfiguratorHub.GetGeoDevices(): ", e);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Возвращает результат - обращён ли клиент в очередь применения,
        /// результат выполнения команды "Применение системы" будет выдан методом "OnReceiveCommandCallbacks()"
        /// </summary>
        public bool ApplySystem(String connectionId, Guid commandToken)
        {
            // Returns true as soon as the connection is accepted; the apply outcome reaches the
            // client only later through OnReceiveCommandCallbacks keyed by commandToken.
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.ApplySystem(): Предъявлен неверный идентификатор соединения (connectionId).");
                return false;
            }

            // The throttling inhibitor decides when InternalApplySystem actually runs with this
            // token, so true here means the request was handed over, not that it succeeded.
            ApplayInhibitor.ExecuteAction(commandToken);
            return true;
        }

        /// <summary>
        /// async void so the inhibitor can call it as Action&lt;Guid&gt;; all work runs on a pool
        /// thread, and every failure is reported through the callback rather than rethrown.
        /// </summary>
        private async void InternalApplySystem(Guid commandToken)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Set first inside the task so the edit methods start refusing work before the
                    // save wait and the apply itself.
                    inApplay = true;
                    // A closed or invalid event means the instance has been disposed; the method
                    // returns, and the finally block still clears inApplay.
                    if (saveMre.IsInvalidOrClosed())
                    {
                        log.Error("Вызов Apply после завершения ConfiguratorHubProxy");
                        return;
                    }
                    // Waits at most 10000 milliseconds for a running save to finish, and continues
                    // with the apply whether or not the event was signaled in that time.
                    saveMre.WaitOne(10000);
                    // Builds one pair per system, each pairing the system GUID with Guid.Empty, so
                    // every system in the model is applied in one command run.
                    var pairList = ApplicationManager.Instance
                        .GetDataController()
                        .GetSystemTreeNodes()
                        .Select(system => new PairGuids(system.Guid, Guid.Empty))
                        .ToList();
                    // Runs the apply command by GUID over all pairs with two true BoolParams; the
                    // second is marked as Apply.
                    var applyResult = ApplicationManager.Instance.GetProgrammer().Run(applySystemCommandGuid, pairList,
                        new EnumParams<BoolParams>((new[]
                        {
                            new BoolParams(true),
                            new BoolParams(true) //Apply
                        })));
                    // Reports the Run result to clients through ApplicationInitializer, tagged
                    // with the command GUID and the caller's token.
                    ApplicationInitializer.Instance.OnReceiveCommandCallbacks(
                    new[]
                    {
                        new ApiCommandTokenResult
                        {
                            CommandGuid = applySystemCommandGuid,
                            CommandToken = commandToken,
                            Result = applyResult ? CommandResultEnum.Success : CommandResultEnum.Error
                        }
                    });
                }
                catch (Exception e)
                {
                    // A failure is reported as Error with the same token, so a client waiting for
                    // its token receives an answer either way.
                    log.Error("ConfiguratorHub.ApplySystem(): ", e);
                    ApplicationInitializer.Instance.OnReceiveCommandCallbacks(new[]
                    {
                        new ApiCommandTokenResult
                        {
                            CommandGuid = applySystemCommandGuid,
                            CommandToken = commandToken,
                            Result = CommandResultEnum.Error
                        }
                    });
                }
                finally
                {
                    // Cleared in finally so the edit methods accept work again after success,
                    // failure or the early return on a disposed event.
                    inApplay = false;
                }
            });
        }

        /// <summary>
        /// Synchronous save entry: waitReason carries the flag that SaveProject returned, or false
        /// when the call is rejected.
        /// </summary>
        public void SaveSystem(String connectionId, Guid commandToken, out bool waitReason)
        {
            if (!CommonStorage.IsAutheniticatedForEvents(connectionId))
            {
                log.Error("ConfiguratorHub.ApplySystem(): Предъявлен неверный идентификатор соединения (connectionId).");
                waitReason = false;
                return;
            }
            // Blocks this hub call until the background save signals saveMre.
            InternalSaveSystemSync(out waitReason);
        }

        private void InternalSaveSystemSync(out bool waitReason)
        {
            // While an apply runs, the save is skipped and waitReason is false.
            if (inApplay == true)
            {
                waitReason = false;
                return;
            }
            var wr = false;
            // The closure captures wr so the background save can hand its flag back to this thread
            // before the event is set.
            Action<bool> getResult = (result) => { wr = result; };
            // Passes the callback through the save inhibitor; InternalSaveSystem resets saveMre
            // before its first await, so when the inhibitor invokes it on this thread the wait
            // below holds until the save completes.
            SaveInhibitor.ExecuteAction(getResult);
            // Waits without a timeout; if the save was not started, the event may already be
            // signaled and wr stays false.
            saveMre.WaitOne();
            waitReason = wr;
        }

        /// <summary>
        /// async void target of the save inhibitor; the result travels only through resultGetter,
        /// and saveMre marks when that result is available.
        /// </summary>
        private async void InternalSaveSystem(Action<bool> resultGetter)
        {
            // Returns before resetting the event, so a waiter is not held by a save that never
            // starts and no result is delivered.
            if (inApplay)
            {
                return;
            }
            // A closed event means the instance has been disposed, so no save is started.
            if (saveMre.IsInvalidOrClosed())
            {
                return;
            }
            // Reset happens synchronously before the await, which makes an apply or a synchronous
            // save caller wait for this save from this point on.
            saveMre.Reset();
            try
            {
                var waitReason = false;
                // The save runs on a pool thread; waitReason is captured by the lambda and passed
                // by ref to SaveProject.
                var res = await Task.Run(() =>
                {
                    try
                    {
                       // Saves the project with the "database" argument and the application's
                       // management info; SaveProject may set waitReason through the ref argument.
                       Dc.SaveProject("database", ApplicationManager.Instance.ManagmentInfo, ref waitReason, true, true);
                        return waitReason;
                    }
                    catch (Exception e)
                    {
                       log.Error("Ошибка сохранения системы", e);
                       return waitReason;
                    }
                });
                // The flag is delivered to the waiting caller before the event is set in finally,
                // so InternalSaveSystemSync reads the updated value.
                resultGetter?.Invoke(res);
            }
            finally
            {
                // Signals waiting apply and save callers even when the save failed; the check
                // skips the Set when the event was disposed in the meantime.
                if (!saveMre.IsInvalidOrClosed())
                {
                    saveMre.Set();
                }
            }
        }

        #region Disposable
        /// <summary>
        /// Static logger shared by all instances; every method writes its failures here with its
        /// own method name prefix.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ConfiguratorHubProxy));

        /// <summary>
        /// Standard dispose pattern: only the disposing path releases the event and inhibitors,
        /// while the finalizer path just marks the object disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Disposes saveMre first, which makes later save and apply calls see IsInvalidOrClosed
            // and return early; the inhibitors are released through SafeDispose even if they were
            // never created.
            if (disposing && !disposed)
            {
                saveMre.SafeDispose();
                applayInhibitor.SafeDispose();
                saveInhibitor.SafeDispose();
            }
            // Set outside the if, so after the finalizer path a later Dispose call no longer
            // releases anything.
            disposed = true;
        }

        /// <summary>
        /// Public dispose releases the managed resources and suppresses finalization, so the
        /// finalizer never runs afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called and only marks the instance disposed, leaving the
        /// event and inhibitors to their own cleanup.
        /// </summary>
        ~ConfiguratorHubProxy()
        {
            Dispose(false);
        }
        #endregion
    }
}
