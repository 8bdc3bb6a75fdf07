using System;

namespace Welbeza.Solutions
{
    public class ALSolutionEnums
    {

        public ALSolutionEnums()
        {
        }

        /// <summary>
        /// DisplayMode for View, Edit and outputs.
        /// </summary>
        public enum Display
        {
            LIST,
            READONLY,
            EDIT
        }
        public enum m_Display
        {
            READONLY, //0
            OUTPUT,   //1      
            EDIT      //2
        }

        public enum DB_Display
        {
            READONLY,
            EDIT
        }

        /// <summary>
        /// Denotes a Site or Solution.
        /// </summary>
        public enum m_SolutionType
        {
            SITE,
            SOLUTION
        }	
        /// <summary>
        /// Denotes the FieldDefinitionXml is an xml path or Inner Xml.
        /// </summary>
        public enum ConfigXmlType  
        {
            InnerXml,
            XmlPath
        }
        /// <summary>
        /// Denotes the source type.
        /// </summary>
        public enum SourceType  
        {
            XMLPath,
            InnerXML
        }

        public enum TranslationNodeType
        {
            FORMNAME,
            SECTIONHEADING,
            FIELDNAME,
            HELPHEADER,
            HELPCONTENT,
            INSTRUCTIONS,
            ACTION,
            TOOLTIP,
            SPECIALTYPETEXT
        }

        public enum SelectionTreeType
        {
            Filter,
            Field
        }

        #region "WF - ENUMS"

        public enum AppContextType
        {
            EDITOR,
            PUBLISHER
        }

        /// <summary>
        /// DisplayType for Select Control Creation(SingleSelect or MultiSelect).
        /// </summary>
        public enum DisplayType
        {
            MultiSelect,
            SingleSelect
        }
        /// <summary>
        /// This is used to setup theme types for tinyMCE
        /// </summary>
        public enum themetype
        {
            Simple,
            Advanced,
            Custom
        }
        /// <summary>
        /// This is used to setup columns which will be using
        /// combined the two formats
        /// </summary>
        public enum ColumnFormatType
        {
            SingleColumn,
            TwoColumn
        }
        /// <summary>
        /// This is used to setup default plugins for tinyMCE
        /// </summary>
        public enum plugins
        {
            searchreplace,
            insertdatetime,
            table,
            directionality,
            fullscreen,
            preview,
            AddToTheme
        }
        /// <summary>
        /// This is used to setup toolbar buttons for tinyMCE
        /// </summary>
        public enum ToolbarButton
        {
            bold,
            italic,
            underline,
            strikethrough,
            justifyleft,
            justifycenter,
            justifyright,
            justifyfull,
            bullist,
            numlist,
            outdent,
            indent,
            cut,
            copy,
            paste,
            undo,
            redo,
            link,
            unlink,
            code,
            hr,
            removeformat,
            formatselect,
            fontselect,
            fontsizeselect,
            sub,
            sup,
            forecolor,
            backcolor,
            newdocument,
            searchreplace,
            insertdatetime,
            table,
            directionality,
            fullscreen,
            preview
        }
        /// <summary>
        /// This is used to setup toolbar buttons rows for tinyMCE
        /// </summary>
        public enum ToolbarRow
        {
            one,
            Two,
            Three
        }
        public enum toolbarallignType
        {
            Left,
            Right,
            Center
        }
        public enum toolbarlocationType
        {
            Top,
            Bottom
        }
        public enum statusbarlocationType
        {
            None,
            Bottom,
            Top
        }
        public enum mode
        {
            EDIT,
            READ
        }
        public enum SuggestionListControl_DisplayMode
        {
            Edit,
            ReadOnly
        }
        public enum NamingTree_DisplayLayout
        {
            SingleRow,
            List
        }
        public enum ExchangeRateEnumCodes
        {
            NEW = 0,
            INVALIDSTARTDATE = 1,
            INVALIDENDDATE = 2,
            INVALIDFILEFORMAT = 3,
            INVALIDSTARTANDENDDATE = 4,
            ALREADYEXISTS = 5,
            DUPLICATEENTRY = 6,
            INITIALSTATUS = -1
        }
        // Virtual Enterprise Screens Introduce Values
        public enum InviteeType
        {
            User=0,
            Group=1
        }
        public enum ForumStatus
        {
            Active = 0,
            InActive = 1,
            All = 2
        }
        public enum ForumStatusValues
        {
            Close = 0,
            Open = 1,
            Reopen = 2
        }
        public enum TopicStatusValues
        {
            Close = 0,
            Open = 1,
            Reopen = 2
        }
        public enum Facet_Association_DisplayModeType
        {
            Edit,
            Create,
            ReadOnly
        }
        public enum Facet_Association_Layout
        {
            Single = 1,
            Double = 2
        }
        public enum DAM_CheckIn_ScreenMode
        {
            CheckIn = 0,
            Confirmation = 1
        }
        public enum AP_DisplayModeType
        {
            POPUPMODE,
            NORMAL
        }
        public enum AP_GenerationModeType
        {
            POINTANDCLICK,
            STEPBYSTEP
        }
        public enum AP_SelectionType
        {
            CheckBox,
            RadioButton,
            None
        }
        public enum DateTimeFormattingType
        {
            LONGDATETIME,
            SHORTDATETIME,
            REGULARDATETIME
        }
        public enum DateFormattingType
        {
            LONGDATE,
            SHORTDATE,
            REGULARDATE
        }

        /// <summary>
        /// This will provide the Mode of the Post List(ReadOnly or Editable)
        /// </summary>
        public enum PostListScreenModeType
        {
            READONLY,
            EDITABLE
        }

        /// <summary>
        /// This will provide the Mode of the Screens(ReadOnly or Editable)
        /// </summary>
        public enum ScreenModeType
        {
            READONLY,
            EDITABLE        
        }

        /// <summary>
        /// This will provide the Mode of the Forum list View
        /// </summary>
        public enum targetList
        {
            Forum_List,
            Topic_List
        }

        /// <summary>
        /// This will provide the Mode of the Forum list View
        /// </summary>
        public enum CurrentScreenType
        {
            ForumList,
            AddForum
        }

        #endregion

        public enum m_DisplayModeForMoreInfo
        {
            READONLY,
            EDITABLE               
        }

        public enum TextBoxType
        {
            RichText,
            SimpleText,
            Custom
        }

        public enum DAM_CheckIn_Layout
        {
            Single =   1,
            Double =   2
        }

         public enum DAM_CheckIn_SubmitType
        {
            CheckIn,
            VersionUpload
        }
    }
}
