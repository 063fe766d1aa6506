using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HelloWolrd.Views;
using PluginInterface.ViewModels;
using PluginInterface.Messages;

namespace HelloWolrd.ViewModels
{
    public partial class MainWindowViewModel : BaseViewModel
    {
    }
}
