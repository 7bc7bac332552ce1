/*
 * The files name the MvvmLightLibs messenger MVVMLight.Messaging.Messenger: this joins that name
 * to the package's GalaSoft.MvvmLight.Messaging.Messenger (Messenger.Default is the package's).
 */
namespace MVVMLight.Messaging
{
    public class Messenger : GalaSoft.MvvmLight.Messaging.Messenger
    {
    }
}
