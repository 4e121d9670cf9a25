// Стенд-ин страниц UserMonitorGUI (монитора пользователя, другой программы): страница проекта
// показывает только проект, для которого открыта.
using System.Windows;
using System.Windows.Controls;

namespace UserMonitorGUI.ProjectPages.MenuPages
{
    public class MainProjectPage : Page
    {
        public MainProjectPage(string projectName)
        {
            Title = projectName;
            Content = new TextBlock
            {
                Text = $"Монитор проекта {projectName}",
                FontSize = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
