/*
 * Declares IDataManager, an empty interface in the MagicData namespace.
 */
namespace MagicData
{
    public interface IDataManager
    {
    }
}
