/*
 * Command base whose constructor takes the commandType byte as an argument, so each subclass does
 * not set it itself.
 */
namespace BaseLonPackets.Packets
{
    using Core;

    public abstract class BaseServiceCommand : BaseCommand
    {
        protected BaseServiceCommand(IAddres addres, CommandType type, bool authMode) : base(addres, authMode)
        {
            commandType = type;
        }
    }
}
