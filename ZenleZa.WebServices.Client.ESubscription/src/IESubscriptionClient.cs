/*
 * Single entry point exposing the two module clients, Nexo and Gt, as properties.
 */
using ZenleZa.WebServices.Client.ESubscription.Modules.Gt;
using ZenleZa.WebServices.Client.ESubscription.Modules.Nexo;

namespace ZenleZa.WebServices.Client.ESubscription;

public interface IESubscriptionClient
{
    INexoClient Nexo { get; }
    IGtClient Gt { get; }
}
