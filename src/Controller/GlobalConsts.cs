/*
 * Holds shared static values: three RGB colours, the bounds and step size for a UI scale, and
 * folder names for reports and backups. The fields are public static but not readonly, so any code
 * can reassign them.
 */
using System;
using System.Net.Sockets;
using Anwesenheitsprüfung.Controller;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace Anwesenheitsprüfung.Controller
{
    class GlobalConsts
    {
        public static Color CYDAVIK_GREEN = Color.FromRgb(128, 186, 36);
        public static Color CYDAVIK_GRAY = Color.FromRgb(74, 92, 102);
        public static Color CYDAVIK_RED = Color.FromRgb(184, 0, 64);
        /// <summary>
        /// With these bounds and step, the scale runs 0.8, 0.9 … 2.0, which is 13 values.
        /// </summary>
        public static float UI_SCALE_MIN = 0.8f;
        public static float UI_SCALE_MAX = 2f;
        public static float UI_SCALE_STEPS = 0.1f;
        public static String DATA_FOLDER_REPORTS = "Berichte";
        public static String DATA_FOLDER_BACKUP = "Backup";
    }
}
