/*
 * Shows a small popup image only when the current culture is Korean and a number is passed as the
 * first command-line argument; otherwise the constructor ends the process. The number picks one of
 * two embedded images. The window is then moved against the right and bottom edges of the primary
 * screen. The close image closes the window and shows a hand cursor while hovered.
 */
using System;
using System.Diagnostics;
using System.Windows;  
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace LGPlatformManagerWPF
{
    public partial class MainWindow : Window
    {        
        public MainWindow()
        {
            string culture = System.Globalization.CultureInfo.CurrentCulture.ToString();

            Trace.WriteLine("[SELSALIO Platform Manager(PopUp)] >> OnStartUp >> CurrentCulture : " + culture);

            // Exact string comparison on the culture name, so any other culture exits.
            if (culture == "ko-KR")
            {
                InitializeComponent();

                string[] args = System.Environment.GetCommandLineArgs();
                Trace.WriteLine("GetCommandLineArgs: " + String.Join(", ", args));

                // args[0] is the executable path, so a length above 1 means at least one user
                // argument.
                if (args.Length > 1)
                {
                    // Non-numeric text such as "abc" makes Convert.ToInt32 throw from the
                    // constructor. Values 1 and 2 pick an image, and any other number leaves the
                    // image empty.
                    switch (Convert.ToInt32(args[1]))
                    {
                        case 1:
                            Image_Contents.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/24V50N_B.PNG"));
                            break;
                        case 2:
                            Image_Contents.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/27V70N_B.PNG"));
                            break;
                        default:
                            Image_Contents.Source = null;
                            break;
                    }

                    // Width and Height come from the layout loaded by InitializeComponent.
                    // Example: with a 1920 by 1040 area and a 300 by 200 window, Left = 1620 and
                    // Top = 1040 - 200 + 20 = 860, putting the last 20 units past the bottom edge.
                    Left = SystemParameters.FullPrimaryScreenWidth - this.Width;
                    Top = SystemParameters.FullPrimaryScreenHeight - this.Height + 20;

                    Visibility = Visibility.Visible;
                    UpdateLayout();
                }
                else
                {
                    Environment.Exit(0);
                }
            }
            else
            {
                Environment.Exit(0);
            }
        }

        private void Image_CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Image_CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand cursor marks the image as clickable, and MouseLeave restores the arrow.
            Image_CloseButton.Cursor = Cursors.Hand;
        }

        private void Image_CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Image_CloseButton.Cursor = Cursors.Arrow;
        }
    }
}
