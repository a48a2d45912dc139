// Stand-in for the desktop host application (Elravo.Wpf.Framework.*): the command class and the
// diagram model the XML export plug-in uses.

using System;
using System.Windows;
using System.Windows.Input;
using Elravo.ModelFramework;

namespace Elravo.Wpf.Framework.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> mExecute;

        public DelegateCommand(Action<object> aExecute)
        {
            mExecute = aExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object aParameter)
        {
            return true;
        }

        public void Execute(object aParameter)
        {
            mExecute(aParameter);
        }
    }
}

namespace Elravo.Wpf.Framework.Diagram.Model
{
    /// <summary>
    /// Where a model sits on its diagram; attached to the model.
    /// </summary>
    public class DiagramItemModel : AttachedModel
    {
        public Point Position { get; set; }
    }
}
