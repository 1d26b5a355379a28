/*
 * Builds a control tree from a form description file by streaming its XML with XmlTextReader.
 * Nothing is built until the "xhtml:body" element, which is mapped onto the caller's root. Every
 * later element becomes a control made by MClassFactory from its tag name and optional type
 * attribute, and is appended to the control currently open. Each control gets OnCreate, then its
 * attributes through SetAttribute, then OnInitialize when its start tag is read; it gets OnLoad
 * once its end tag closes it, after all its children. Text and CDATA go to the open control; any
 * exception is logged, and the reader is always closed.
 */
namespace JalvoVan.Framework
{
    using System;
    using System.Xml;

    public class MXFormsParser
    {
        public bool Load(string path, XFormsElement root)
        {
            XmlTextReader reader = null;
            string currentName = null;
            MUtils.WriteLog("Load", "'" + path + "'");
            try
            {
                // Holds, for each XML depth, the control created at that depth. An end tag closes
                // the open control only when it is the one its own start tag created, so elements
                // that created nothing leave current unchanged.
                XFormsElement[] stack = new XFormsElement[0x100];
                XFormsElement current = null;
                reader = new XmlTextReader(path);
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    XmlNodeType nodeType = reader.NodeType;
                    if (nodeType == XmlNodeType.Element)
                    {
                        string name = reader.Name;
                        currentName = name;
                        bool created = false;
                        if (current == null)
                        {
                            if (name != "xhtml:body")
                            {
                                continue;
                            }
                            current = root;
                            stack[reader.Depth] = current;
                            created = true;
                        }
                        else
                        {
                            // For example, <input type="text"> gives "input:text" and the factory
                            // key "xforms.input:text"; an empty type attribute leaves just
                            // "input".
                            string fullName = name;
                            int attributeCount = reader.AttributeCount;
                            for (int j = 0; j < attributeCount; j++)
                            {
                                reader.MoveToAttribute(j);
                                if (!reader.Name.Equals("type"))
                                {
                                    continue;
                                }
                                string typeValue = reader.Value;
                                if (typeValue.Length > 0)
                                {
                                    fullName = fullName + ":" + typeValue;
                                }
                                break;
                            }
                            reader.MoveToElement();
                            XFormsElement child = null;
                            // A caption inside a button is not made into a control. Current stays
                            // the button, so the caption's text reaches the button through Text
                            // with "caption" as the name.
                            if ((fullName == "caption") && (current is XFormsButton))
                            {
                                child = null;
                            }
                            else
                            {
                                child = (XFormsElement) MClassFactory.CreateInstance("xforms." + fullName);
                            }
                            // If the factory returns null or AppendChild refuses the child, the
                            // element is not entered, and any nested elements attach to the
                            // nearest created ancestor.
                            if ((child != null) && (current.AppendChild(child) != null))
                            {
                                current = child;
                                stack[reader.Depth] = current;
                                created = true;
                            }
                        }
                        if (created)
                        {
                            current.OnCreate();
                            int count = reader.AttributeCount;
                            for (int k = 0; k < count; k++)
                            {
                                reader.MoveToAttribute(k);
                                current.SetAttribute(reader.Name, reader.Value);
                            }
                            reader.MoveToElement();
                            current.OnInitialize();
                        }
                        // Self-closing elements produce no EndElement node, so the control is
                        // closed here, right after it is created.
                        if (reader.IsEmptyElement)
                        {
                            XFormsElement last = stack[reader.Depth];
                            if ((current != null) && (last == current))
                            {
                                current.OnLoad();
                                current = current.Parent();
                            }
                        }
                        continue;
                    }
                    if (nodeType == XmlNodeType.EndElement)
                    {
                        XFormsElement last = stack[reader.Depth];
                        if ((current != null) && (last == current))
                        {
                            current.OnLoad();
                            current = current.Parent();
                        }
                        continue;
                    }
                    if (nodeType == XmlNodeType.CDATA)
                    {
                        if (current != null)
                        {
                            // currentName is the most recently opened element, even one that was
                            // skipped or has already closed. CDATA is passed untrimmed, unlike the
                            // text below.
                            current.Text(currentName, reader.Value);
                        }
                        continue;
                    }
                    if (nodeType != XmlNodeType.Text)
                    {
                        continue;
                    }
                    // Whitespace-only text between tags trims to empty and is dropped.
                    string text = reader.Value.Trim();
                    if ((text.Length > 0) && (current != null))
                    {
                        current.Text(currentName, text);
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                MUtils.WriteLog("MXFormsParser::Load", exception);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return false;
        }
    }
}
