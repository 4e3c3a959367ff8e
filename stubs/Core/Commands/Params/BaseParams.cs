// Замена внешней сборки Core: параметры команд ядра.
using System;

namespace Core.Commands.Params
{
    public class BaseParams
    {
    }

    public class BoolParams : BaseParams
    {
        public BoolParams(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class EnumParams<T> : BaseParams where T : BaseParams
    {
        public EnumParams(T[] items)
        {
            Items = items;
        }

        public T[] Items { get; }
    }

    public class MoveUserParams : BaseParams
    {
        /// <param name="groupGuid">Группа, в которую перемещается пользователь</param>
        /// <param name="number">Номер пользователя в новой группе (null - прежний)</param>
        public MoveUserParams(Guid groupGuid, int? number = null)
        {
            GroupGuid = groupGuid;
            Number = number;
        }

        public Guid GroupGuid { get; }

        public int? Number { get; }
    }
}
