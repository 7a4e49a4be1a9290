/*
 * Shows one book as a list-view row, with its suffix as the item text and its title in a second
 * column, and builds the book's menu tree when a menu file path is assigned. Assigning
 * XMLMenusFile runs CreateMenusNodes. It loads a program menu from the Programs folder, or a
 * built-in fallback, and checks the portfolio file's barred flags against the user's group level.
 * It then splices the portfolio's linked elements into the menu, and Recur turns the XML into
 * MenusNode tree nodes tagged with dotted paths. The top-level nodes are kept for TopLevelMenus; a
 * barred book gets none and is drawn struck out in gray.
 */
#region using

using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;

#endregion

namespace Calteto.EvviRio
{
    internal class BooksListItem: ListViewItem
    {
        #region Constants

        /// <summary>
        /// Text of the temporary tree node that collects the top-level menus; it never appears in
        /// TopLevelMenus itself.
        /// </summary>
        private const string ROOT_NODE_NAME = "root";

        #endregion

        private long _RecordPosition         = 0;
        private string m_Suffix                = null;
        private string m_Title                 = null;
        private byte m_MenuRefresh             = 0;
        private int m_RefreshVer               = 0;
        private string m_XMLMenusFile          = null;
        /// <summary>
        /// Stays null until a non-null menu file is assigned, and is set back to null when the book
        /// turns out to be barred.
        /// </summary>
        private MenusNode[] m_TopLevelMenus    = null;
        /// <summary>
        /// Passed to every MenusNode that Recur creates for this book.
        /// </summary>
        private DirectoryInfo _PortfolioFolder = null ;
        private bool _IsBarred                 = false ;

        #region Constructor

        /// <summary>
        /// Passing Suffix to the base constructor makes it the first column; the title is added as
        /// the second column.
        /// </summary>
        internal BooksListItem(string Title, string Suffix, long RecordPosition, byte MenuRefresh, int RefreshVer, string PortfolioFolder) : base(Suffix)
        {
            _PortfolioFolder = new DirectoryInfo( PortfolioFolder ) ;
            m_Suffix         = Suffix;
            m_Title          = Title;
            m_RefreshVer     = RefreshVer;
            m_MenuRefresh    = MenuRefresh;
            _RecordPosition  = RecordPosition ;
            base.SubItems.Add(Title);
        }
        #endregion

        #region Private
                             
        /// <summary>
        /// A null path returns at once, leaving the existing menus and barred state unchanged.
        /// </summary>
        private void CreateMenusNodes(string FileToLoad)
        {            
            CaltetoDiag.ProgTraceEnter();
            if(FileToLoad != null)
            {
                string   DefaultPrgFile     = null ;
                TreeNode RootNode           = null ;
                XmlDocument xmlMenuDoc      = null ;
                XmlDocument xmlPortfolioDoc = null ;
               
                try
                {
                    string ProgramsFolder = Path.Combine(
                        frmMDIMain.SelectedRootDataSpec.FullName, "Programs"
                    );

                    // The program menu is named from the first three characters of the portfolio
                    // file name, e.g. "ABCbook.xml" gives "ABCpmnu.sec" in the Programs folder; a
                    // name shorter than three characters makes Substring throw.
                    DefaultPrgFile = Path.Combine( 
                            ProgramsFolder, new FileInfo( FileToLoad).Name .Substring( 0 , 3 ) + "pmnu.sec"
                    );

                    xmlMenuDoc = new XmlDocument();
                    // With no resolver, external resources referenced by the document are not
                    // fetched during Load.
                    xmlMenuDoc.XmlResolver = null;
                    bool isDefaultMenu = File.Exists( DefaultPrgFile ) ;
                    if ( isDefaultMenu )
                    {
                        xmlMenuDoc.Load( DefaultPrgFile );
                    }
                    else
                    {
                        // Fallback menu holding only the "Text Menus" entry, used when no program
                        // menu file exists.
                        xmlMenuDoc.LoadXml( "<root><menu displaytext='Text Menus' tooltiptext='Traditional Menus'></menu></root>" );
                    }

                    // Reset here so that a missing portfolio file leaves the book unbarred.
                    _IsBarred = false;
                    if (File.Exists(FileToLoad))
                    {      
                        xmlPortfolioDoc = new XmlDocument();
                        xmlPortfolioDoc.XmlResolver = null;
                        xmlPortfolioDoc.Load( FileToLoad ) ;

                        string barred = xmlPortfolioDoc.DocumentElement.GetAttribute("barred");
                        // Each character of "barred" is a flag for one group level, and a level
                        // past the end of the string counts as barred. With "NYN", level 2 reads
                        // 'Y' and is barred, level 3 reads 'N' and is not, and level 4 exceeds the
                        // length and is barred. A blank attribute never bars.
                        _IsBarred = barred.Trim() != string.Empty && 
                                        ( TheApp.GroupLevel > barred.Length || barred[  TheApp.GroupLevel - 1 ] == 'Y' ) ;
                    }

                    if ( ! _IsBarred)
                    {
                        // Splicing only happens when a real program menu was loaded and the
                        // portfolio file exists; the fallback menu is used as it is.
                        if (isDefaultMenu && xmlPortfolioDoc != null)
                        {      
                            // add all the non traditional menu items
                            XmlNodeList xmlPortfolioMenus = xmlPortfolioDoc.SelectNodes(string.Format("//*[@link{0}]", string.Empty));

                            IEnumerator xmlPortfolioMenusEnumerator = xmlPortfolioMenus.GetEnumerator();
                        
                            while (xmlPortfolioMenusEnumerator.MoveNext())
                            {
                                // The element is cloned so that removing its link attribute does
                                // not change the portfolio document.
                                XmlElement xmlPortfolioElem = (XmlElement) ((XmlElement) xmlPortfolioMenusEnumerator.Current).CloneNode(true);

                                string strLinkTo = xmlPortfolioElem.GetAttribute("link");
                                xmlPortfolioElem.RemoveAttribute("link");

                                XmlNode xmlMenuNode = xmlMenuDoc.SelectSingleNode(string.Format("//*[@link{0}]", "=" + strLinkTo));
                                if (xmlMenuNode != null)
                                {
                                    // A new element is built in the menu document because nodes
                                    // owned by the portfolio document cannot be inserted into it
                                    // directly.
                                    XmlNode xmlNewElem = xmlMenuDoc.CreateElement(xmlPortfolioElem.Name);

                                    xmlNewElem.InnerXml = xmlPortfolioElem.InnerXml;
                                    
                                    // The portfolio element takes the linked menu node's place in
                                    // its parent, and the old node's own children and attributes
                                    // are dropped.
                                    xmlMenuNode.ParentNode.ReplaceChild(xmlNewElem, xmlMenuNode);

                                    foreach (XmlAttribute xmlAttrib in xmlPortfolioElem.Attributes)
                                    {                                    
                                        XmlAttribute xmlNewAttrib = xmlMenuDoc.CreateAttribute(xmlAttrib.Name);                                    
                                        xmlNewAttrib.Value = xmlAttrib.Value;
                                        xmlNewElem.Attributes.Append(xmlNewAttrib);
                                    }
                                }
                            }
                        }

                        RootNode  = new TreeNode(ROOT_NODE_NAME);
                        // An empty root tag makes top-level tags start with a dot, e.g. ".1".
                        RootNode.Tag = string.Empty;
                        Recur(xmlMenuDoc.DocumentElement.ChildNodes, RootNode);
                        m_TopLevelMenus = new MenusNode[RootNode.Nodes.Count];
                        for (int TopLevelCount  = 0; TopLevelCount<RootNode.Nodes.Count ; TopLevelCount ++)
                        {
                            // The cast relies on Recur having added only MenusNode children to the
                            // root.
                            m_TopLevelMenus[TopLevelCount] = (MenusNode) RootNode.Nodes[TopLevelCount];
                        }
                    }
                    else
                    {
                        m_TopLevelMenus = null;
                        // The strikeout font is derived from the item's current font, so its
                        // family and size are kept.
                        Font = new Font(Font, FontStyle.Strikeout);
                        ForeColor = SystemColors.GrayText;
                    }
                }
                finally
                {
                    CaltetoDiag.ProgTraceLeave();
                }
            }
        }

        /// <summary>
        /// Depth-first walk that builds one MenusNode per element and tags it with its 1-based
        /// position appended to its parent's tag. For example, the second top-level menu gets ".2",
        /// and that menu's first child gets ".2.1".
        /// </summary>
        private void Recur(XmlNodeList List,TreeNode Parent)
        {           
            CaltetoDiag.ProgTraceEnter();
            try
            {
                MenusNode node = null;
                if (List.Count != 0)
                {
                    foreach(XmlNode item in List)
                    {
                        // Text, comment and other non-element nodes are skipped, so they take no
                        // index and do not shift the numbering.
                        if (item is XmlElement)
                        { 
                            node = MenusNode.CreateMenusNode( (XmlElement) item, Parent, _PortfolioFolder, Suffix ) ;
                            Parent.Nodes.Add(node);
                            if (node.Text != "Text Menus" ) 
                            {
                                node.Tag = Parent.Tag + "." + (node.Index + 1).ToString();
                            }
                            else 
                            {
                                // The "Text Menus" node gets the fixed tag ".Text" instead of a
                                // number, and its children become ".Text.1", ".Text.2" and so on.
                                node.Tag = ".Text";
                            }
                            Recur(item.ChildNodes, node);
                        }
                    }
                }
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        #endregion

        #region Properties

        internal bool IsBarred
        {
            get
            {
                return _IsBarred;
            }
        }

        internal byte MenuRefresh
        {
            get
            {
                return m_MenuRefresh;
            }
            set
            {
                m_MenuRefresh = value;
            }
        }

        internal int RefreshVer
        {
            get
            {
                return m_RefreshVer;
            }
            set
            {
                m_RefreshVer = value;
            }
        }

        internal long RecordPositionInManBooks
        {
            get
            {
                return _RecordPosition;
            }
        }

        internal MenusNode[] TopLevelMenus
        {
            get
            {
                return m_TopLevelMenus;
            }
           
        }

        internal string XMLMenusFile
        {
            get
            {
                return m_XMLMenusFile;
            }
            set
            {
                CaltetoDiag.ProgTraceEnter();
                try
                {
                    // The menus are built before the path is stored, so if loading throws,
                    // XMLMenusFile keeps its previous value.
                    CreateMenusNodes(value);
                    m_XMLMenusFile = value;
                }
                finally
                {
                    CaltetoDiag.ProgTraceLeave();
                }
            }
        }

        internal string Suffix
        {
            get
            {
                return m_Suffix;
            }
        }

        internal string Title
        {
            get
            {
                return m_Title;
            }
        }
        #endregion
    }
}
