// Stand-in for Unity IAP (UnityEngine.Purchasing.Extension): the purchasing module and store configuration types.
namespace UnityEngine.Purchasing.Extension
{
    /// <summary>
    /// A store module given to ConfigurationBuilder.Instance.
    /// </summary>
    public interface IPurchasingModule
    {
    }

    /// <summary>
    /// Base of the purchasing modules.
    /// </summary>
    public abstract class AbstractPurchasingModule : IPurchasingModule
    {
    }

    /// <summary>
    /// A store's own settings, reached through ConfigurationBuilder.Configure.
    /// </summary>
    public interface IStoreConfiguration
    {
    }
}
