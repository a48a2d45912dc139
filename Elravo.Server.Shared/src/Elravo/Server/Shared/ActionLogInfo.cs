/*
 * Carries a license action paired with a project name and converts it to and from QML element
 * nodes. The QML constructor reads the "Action" and "ProjectName" attributes, and CreateInfo
 * writes them back under an "ActionLogInfo" element. The two static GetActionLogInfos overloads do
 * the same for a whole collection held under an "ActionLogInfos" container, so a list written by
 * one overload can be read back by the other.
 */
using System;
using System.Collections.Generic;
using Elravo.Utils.Qml;

namespace Elravo.Server.Shared
{
    public class ActionLogInfo
    {
        public ActionLogInfo()
        {
            // Invalid is the zero value and marks an info that carries no real action.
            Action = LicenseAction.Invalid;
            ProjectName = "";
        }

        public ActionLogInfo( LicenseAction aAction, string aProjectName )
        {
            Action = aAction;
            ProjectName = aProjectName;
        }

        public ActionLogInfo( QmlElementNode aNode )
        {
            string lActionStr;
            string lProjectName;

            // A missing Action attribute defaults to "None", not "Invalid"; only a value that
            // fails to parse ends up as Invalid.
            lActionStr = aNode.Attributes["Action", LicenseAction.None.ToString()];
            lProjectName = aNode.Attributes["ProjectName", ""];

            LicenseAction lAction = LicenseAction.Invalid;

            try
            {
                // Parsing ignores case, so "downgrade" yields Downgrade; Enum.Parse also accepts a
                // numeric string such as "2".
                lAction = ( LicenseAction )Enum.Parse( typeof( LicenseAction ), lActionStr, true );
            }
            catch ( Exception )
            {
                // Nop, accept invalid values
            }

            Action = lAction;
            ProjectName = lProjectName;
        }

        public QmlElementNode CreateInfo()
        {
            return new QmlElementNode( "ActionLogInfo",
              "Action", Action.ToString(),
              "ProjectName", ProjectName );
        }

        public static ActionLogInfo[] GetActionLogInfos( QmlElementNode aNode )
        {
            // Only ActionLogInfo elements nested under an ActionLogInfos child of aNode are read;
            // if there are none, the result is an empty array.
            var lActionInfos = aNode.SelectNodes( "ActionLogInfos/ActionLogInfo" );
            List<ActionLogInfo> lList = new List<ActionLogInfo>();

            foreach ( QmlElementNode lNode in lActionInfos )
            {
                lList.Add( new ActionLogInfo( lNode ) );
            }

            return lList.ToArray();
        }

        public static QmlElementNode GetActionLogInfos( IEnumerable<ActionLogInfo> aActionLogInfos )
        {
            var lResult = new QmlElementNode( "ActionLogInfos" );

            foreach ( var lActionLogInfo in aActionLogInfos )
                lResult.AddNode( lActionLogInfo.CreateInfo() );

            return lResult;
        }

        public enum LicenseAction
        {
            Invalid = 0,
            None,
            Downgrade,
            Remove,
            NeedsDowngrade
        }

        public LicenseAction Action
        {
            get;
            private set;
        }

        public string ProjectName 
        {
            get;
            private set;
        }
    }
}
