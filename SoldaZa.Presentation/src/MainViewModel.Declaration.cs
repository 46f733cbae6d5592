using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Presentation.Tweaks;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
}
