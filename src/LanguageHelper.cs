using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Servo.WPF
{
    /// <summary>
    /// The texts of Language\English.txt beside the program ("Class.Name=Text" lines, '#' starts
    /// a comment), read once. Windows take their title and messages with GetText and their
    /// captions with SetLanguage.
    /// </summary>
    public static class LanguageHelper
    {
        static readonly Dictionary<string, string> texts = Load();

        static Dictionary<string, string> Load()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", "English.txt");
            if (!File.Exists(path))
            {
                return dict;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int index = line.IndexOf('=');
                if (index > 0 && !line.StartsWith("#"))
                {
                    // The text is kept as written: some messages begin or end with a space.
                    dict[line.Substring(0, index).Trim()] = line.Substring(index + 1);
                }
            }
            return dict;
        }

        /// <summary>
        /// The text of key ("Class.Name"); for a key the file lacks, the part after the last '.',
        /// so nothing shows empty.
        /// </summary>
        public static string GetText(string key)
        {
            string text;
            return texts.TryGetValue(key, out text) ? text : key.Substring(key.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Gives each named element under children that has a "className.Name" key its text:
        /// Header of a GroupBox, Content of another content control (only when it holds no
        /// element), Text of a TextBlock or TextBox.
        /// </summary>
        public static void SetLanguage(UIElementCollection children, string className)
        {
            foreach (object child in children)
            {
                SetText(child, className);
            }
        }

        /// <summary>
        /// Replaces each item of list that has a "className.item" key by its text.
        /// </summary>
        public static void SetLanguage(List<string> list, string className)
        {
            for (int i = 0; i < list.Count; i++)
            {
                string text;
                if (texts.TryGetValue(className + "." + list[i], out text))
                {
                    list[i] = text;
                }
            }
        }

        static void SetText(object element, string className)
        {
            FrameworkElement fe = element as FrameworkElement;
            if (fe == null)
            {
                return;
            }
            string text;
            if (!string.IsNullOrEmpty(fe.Name) && texts.TryGetValue(className + "." + fe.Name, out text))
            {
                if (fe is HeaderedContentControl)
                {
                    ((HeaderedContentControl)fe).Header = text;
                }
                else if (fe is ContentControl)
                {
                    // RunWave's toolbar buttons hold a Border that its code reads back.
                    ContentControl control = (ContentControl)fe;
                    if (control.Content == null || control.Content is string)
                    {
                        control.Content = text;
                    }
                }
                else if (fe is TextBlock)
                {
                    ((TextBlock)fe).Text = text;
                }
                else if (fe is TextBox)
                {
                    ((TextBox)fe).Text = text;
                }
            }

            if (fe is Panel)
            {
                foreach (object child in ((Panel)fe).Children)
                {
                    SetText(child, className);
                }
            }
            else if (fe is ContentControl)
            {
                SetText(((ContentControl)fe).Content, className);
            }
            else if (fe is ItemsControl)
            {
                foreach (object item in ((ItemsControl)fe).Items)
                {
                    SetText(item, className);
                }
            }
            else if (fe is Decorator)
            {
                SetText(((Decorator)fe).Child, className);
            }
        }
    }
}
