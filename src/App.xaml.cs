using System.Windows;

namespace Mp3Reviewer;

public partial class App : Application
{
}
