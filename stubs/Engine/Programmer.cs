// Замена ядра системы безопасности: исполнение команд ядра над моделью (пользователи, группы пользователей, применение систем).
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Commands;
using Core.Commands.Params;
using Core.Commands.Params.Web;
using Core.DeviceTypes;
using Core.tree;

namespace Engine
{
    public class Programmer
    {
        /// <summary>
        /// Узел не найден или не подходит команде.
        /// </summary>
        public const int WrongNodeError = 100;
        /// <summary>
        /// Номер уже занят.
        /// </summary>
        public const int NumberBusyError = 101;

        private readonly EngineModel model;

        public Programmer(EngineModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Исполняет команду над узлом nodeGuid; результат задаётся команде.
        /// </summary>
        public bool Run(BaseCommand command, Guid nodeGuid, BaseParams parameters)
        {
            BaseCommandResult result;
            lock (model.SyncRoot)
            {
                var node = model.Find(nodeGuid);
                result = node == null ? Error("Узел не найден") : Execute(command.CommandID, node, parameters);
            }
            command.SetResult(result);
            return result.GetState() == CommandResultState.Success;
        }

        /// <summary>
        /// Команда над системами (первый Guid пары): применение систем; последний параметр - записать ли конфигурацию в приборы.
        /// </summary>
        public bool Run(Guid commandGuid, List<PairGuids> systems, EnumParams<BoolParams> parameters)
        {
            if (commandGuid != Commands.ApplySystem.CommandID)
                return false;
            lock (model.SyncRoot)
            {
                var nodes = systems.Select(pair => model.Find(pair.First) as SystemTreeNode).ToList();
                if (nodes.Count == 0 || nodes.Contains(null))
                    return false;
                if (parameters.Items.Last().Value)
                    nodes.ForEach(model.Apply);
                return true;
            }
        }

        private BaseCommandResult Execute(Guid commandID, CustomTreeNode node, BaseParams parameters)
        {
            if (commandID == DevFactory.DeleteCommandID)
            {
                model.Remove(node);
                return new BaseCommandResult(CommandResultState.Success);
            }
            if (commandID == DevFactory.AddUserCommandID && parameters is AddUserParams addUser && IsUserGroup(node))
            {
                var scope = UserScope(node);
                var number = addUser.KeepNumber ? addUser.User.Number : FreeNumber(scope);
                if (scope.Any(n => n.Info.Number == number))
                    return new AddCommandResult(new List<AddedNodeItem>(), NumberBusyError);
                return Added(model.AddChild(node, "User", number, Name(addUser.User.Name, addUser.Name)));
            }
            if (commandID == DevFactory.AddSysUserGroupCommandID || commandID == DevFactory.AddUserGroupCommandID)
            {
                var group = (parameters as AddUserGroupParams)?.Group;
                if (group == null || group.IsSystem != node is SystemTreeNode || !(node is SystemTreeNode || node is SegmentTreeNode))
                    return new AddCommandResult(new List<AddedNodeItem>(), WrongNodeError);
                var scope = node.Nodes.OfType<CustomTreeNode>().Where(IsUserGroup).ToList();
                var number = group.Number > 0 ? group.Number : FreeNumber(scope);
                if (scope.Any(n => n.Info.Number == number))
                    return new AddCommandResult(new List<AddedNodeItem>(), NumberBusyError);
                var name = Name(group.Name, ((AddUserGroupParams)parameters).Name);
                return Added(model.AddChild(node, group.IsSystem ? "UserGroup" : "SegmentUserGroup", number, name));
            }
            if (commandID == DevFactory.UpdateUserCommandID && parameters is UpdateUserParams updateUser && node is HWUserTreeNode)
                return Update(node, UserScope(node.ParentNode), updateUser.User.Number, updateUser.User.Name);
            if (commandID == DevFactory.UpdateUserGroupCommandID && parameters is UpdateUserGroupParams updateGroup && IsUserGroup(node))
                return Update(node, node.ParentNode.Nodes.OfType<CustomTreeNode>().Where(IsUserGroup), updateGroup.Group.Number, updateGroup.Group.Name);
            if (commandID == DevFactory.MoveCommandID && parameters is MoveUserParams move && node is HWUserTreeNode
                && model.Find(move.GroupGuid) is CustomTreeNode target && IsUserGroup(target))
            {
                var number = move.Number ?? node.Info.Number;
                if (UserScope(target).Any(n => n != node && n.Info.Number == number))
                    return Error("Номер пользователя занят в новой группе", NumberBusyError);
                model.Move(node, target);
                model.Update(node, number, node.CustomName);
                return new BaseCommandResult(CommandResultState.Success);
            }
            return Error("Команда не применима к узлу");
        }

        private static bool IsUserGroup(CustomTreeNode node) => node is SYSUserGroupTreeNode || node is HWUserGroupTreeNode;

        /// <summary>
        /// Пользователи, среди которых номер пользователя группы group должен быть единственным: все группы системы или сегмента.
        /// </summary>
        private static List<CustomTreeNode> UserScope(CustomTreeNode group)
        {
            return group.ParentNode.Nodes.OfType<CustomTreeNode>().Where(IsUserGroup)
                .SelectMany(g => g.Nodes.OfType<HWUserTreeNode>()).ToList<CustomTreeNode>();
        }

        private static int FreeNumber(List<CustomTreeNode> scope)
        {
            var number = 1;
            while (scope.Any(n => n.Info.Number == number))
                number++;
            return number;
        }

        private static string Name(string name, string defaultName) => string.IsNullOrEmpty(name) ? defaultName : name;

        private static AddCommandResult Added(CustomTreeNode node)
        {
            return new AddCommandResult(new List<AddedNodeItem> { new AddedNodeItem { NodeGuid = node.Guid, NodeNumber = node.Info.Number } });
        }

        private BaseCommandResult Update(CustomTreeNode node, IEnumerable<CustomTreeNode> scope, int number, string name)
        {
            if (number != node.Info.Number && scope.Any(n => n.Info.Number == number))
                return Error($"Номер {number} уже занят", NumberBusyError);
            model.Update(node, number, Name(name, node.CustomName));
            return new BaseCommandResult(CommandResultState.Success);
        }

        private static ExtendedCommandResult Error(string message, int errorCode = WrongNodeError)
        {
            var exception = new ExceptionUpdateUserGroup(errorCode, message);
            return new ExtendedCommandResult(CommandResultState.Error, new CommandMessage { Message = message, Exception = exception });
        }
    }
}
