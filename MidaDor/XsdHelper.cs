/*
 * Reads XSD edit instructions from a comma-separated file, applies them to a schema loaded as an
 * XDocument, and saves the result to a new path. getXsdOverridesFromCSV_Default turns each
 * five-field row into an XsdOverride. applyXsdOverrides loads the input schema once, hands each
 * override in array order to a static helper chosen by its Operation string, and saves only after
 * all of them have run. The helpers share the loaded document, match nodes by local name whatever
 * their prefix, and create new nodes in the root element's namespace. Because overrides run in
 * order, a later row can target a type that an earlier row created.
 */
namespace MidaDor
    {
        using System.IO;
        using System.Xml;
        using System.Xml.Linq;
        using System.Linq;
        using System;
        using System.Collections;
        using System.Collections.Generic;

        public class XsdHelper
        {
            public XsdOverride[] getXsdOverridesFromCSV_Default(string path)
            {
                // Each record must split into exactly this many fields; Split does no quoting, so
                // a value that contains a comma gives more fields and the row is skipped.
                int ncols = 5;

                //
                // CSV: ParentElement,TargetElement,ElementAttributeName,Operation,Value
                //
                string line;
                ArrayList XsdOverrideCollection = new ArrayList();

                using (TextReader reader = new StreamReader(path))
                {
                    // The first line is discarded as the header; an empty or header-only file runs
                    // the loop zero times and returns an empty array.
                    line = reader.ReadLine(); //header line
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] record = line.Split(',');
                        int recSize = record.Count();
                        // Example: "T1,amount,type,updateAttr,xs:decimal" splits into five fields
                        // and becomes one override; a row with four or six fields is reported on
                        // the console and dropped without throwing.
                        if (recSize == ncols)
                        {
                            XsdOverride xso = new XsdOverride();
                            xso.ParentElement = record[0].ToString();
                            xso.TargetElement = record[1].ToString();
                            xso.ElementAttr = record[2].ToString();
                            xso.Operation = record[3].ToString();
                            xso.NewValue = record[4].ToString();
                            XsdOverrideCollection.Add(xso);
                        }
                        else
                        {
                            Console.WriteLine("Warning: getXsdOverridesFromCSV_Default - wrong number of fields in Override record: " + line);
                            Console.WriteLine("Expected: ParentElement,TargetElement,ElementAttributeName,Operation,Value");
                        }
                    }
                }

                // The untyped ArrayList is copied into a typed array; only XsdOverride objects
                // were added, so the cast holds.
                return (XsdOverride[])XsdOverrideCollection.ToArray(typeof(XsdOverride));
            }


            public void applyXsdOverrides(string inputXSD, string outputXSD, XsdOverride[] xo)
            {
                try
                {
                    // DTDs are parsed, but with no resolver set, external entities and DTD files
                    // are not fetched.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                    XDocument xmlDoc;
                    using (XmlReader xmlReader = XmlReader.Create(inputXSD, settings))
                    {
                        xmlDoc = XDocument.Load(xmlReader);
                    }



                    foreach (XsdOverride xsdo in xo)
                    {
                        Console.WriteLine("Processing element: " + xsdo.TargetElement + " " + xsdo.Operation + ": " + xsdo.NewValue);
                        // Operation strings are compared exactly and case-sensitively, so an
                        // unknown or differently cased value matches no branch and the override is
                        // only logged.
                        if (xsdo.Operation == "updateAttr")
                        {

                            updateXSDElementAttribute(xmlDoc, xsdo);
                        }
                        else if (xsdo.Operation == "addEnum3")
                        {
                            // addEnum3 and addEnum4 differ only in the type attribute written on
                            // the new element: plain unary or cdml4:unary.
                            addXSDenum(xmlDoc, xsdo, "unary");
                        }
                        else if (xsdo.Operation == "addEnum4")
                        {
                            addXSDenum(xmlDoc, xsdo, "cdml4:unary");
                        }
                        else if (xsdo.Operation == "addType4")
                        {
                            addType(xmlDoc, xsdo);
                        }
                        else if (xsdo.Operation == "addElement")
                        {
                            addXSDElement(xmlDoc, xsdo);
                        }
                        else if (xsdo.Operation == "addRestriction")
                        {
                            addXSDRestriction(xmlDoc, xsdo);
                        }

                    }

                    // An exception from loading or from any override skips this save, so no output
                    // file is written for a failed run.
                    xmlDoc.Save(outputXSD);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // The bare throw rethrows the original exception with its stack trace after
                    // the message has been printed.
                    throw;
                }
            }

            /// <summary>
            /// Finds every complexType named ParentElement anywhere in the document, then every
            /// element named TargetElement at any depth inside it, and sets attribute ElementAttr
            /// to NewValue on each match, adding the attribute if it is absent. When nothing
            /// matches, the document is left unchanged.
            /// </summary>
            static void updateXSDElementAttribute(XDocument xmlDoc, XsdOverride xsdo)
            {
                var parents = xmlDoc.Elements().Descendants().Where(node => node.Name.LocalName.Equals("complexType")
                                                                    && node.HasAttributes && (string)node.Attribute("name") == xsdo.ParentElement);

                var tElement = parents.Descendants().Where(cNode => (cNode.Name.LocalName.Equals("element")
                                                                        && cNode.HasAttributes && (string)cNode.Attribute("name") == xsdo.TargetElement));

                foreach (XElement res in tElement)
                {
                    res.SetAttributeValue(xsdo.ElementAttr, xsdo.NewValue);
                }
            }


            /// <summary>
            /// Adds a node named TargetElement to the first sequence under complexType
            /// ParentElement that has no direct child of that name; NewValue gives the node's kind,
            /// such as element or complexType.
            /// </summary>
            static void addXSDElement(XDocument xmlDoc, XsdOverride xsdo)
            {
                XElement root = xmlDoc.Root;
                XNamespace ns = root.Name.Namespace;


                //<xs:complexType name="bimcdmBimT.3.1.0">
                var parents = xmlDoc.Elements().Descendants().Where(node => node.Name.LocalName.Equals("complexType")
                                                                    && node.HasAttributes && (string)node.Attribute("name") == xsdo.ParentElement);
                // Descendants finds sequences at any depth inside the parent, including sequences
                // nested in child types, and visits them in document order.
                var ssElement = parents.Descendants().Where(cNode => (cNode.Name.LocalName.Equals("sequence")));

                foreach (XElement res in ssElement)
                {

                    //
                    // Make sure element is new
                    //
                    IEnumerable<XElement> newOne = res.Elements().Where(eNode => (string)eNode.Attribute("name") == xsdo.TargetElement);
                    // A sequence that already holds a child with this name is passed over, and the
                    // search moves on to the next sequence.
                    if (newOne.Count() == 0)
                    {
                        XElement myElement = new XElement(ns + xsdo.NewValue);
                        myElement.SetAttributeValue("name", xsdo.TargetElement);
                        // A new complexType gets an empty sequence, so a later addElement row can
                        // name it as ParentElement and fill it.
                        if (xsdo.NewValue == "complexType")
                        {
                            XElement mySeq = new XElement(ns + "sequence");
                            myElement.Add(mySeq);
                        }
                        res.Add(myElement);
                        // Stops after one insertion, so at most one sequence gains the node even
                        // when several qualify.
                        break;
                    }
                }

            }


            /// <summary>
            /// Ensures a complexType named TargetElement exists, then appends an optional element
            /// named NewValue, typed unaryType, to every direct child of each type with that name.
            /// Example: a row "x,agg,,addEnum3,people3d" on a schema without agg creates
            /// complexType agg holding a choice with element people3d of type unary and minOccurs
            /// 0. ParentElement is not used.
            /// </summary>
            static void addXSDenum(XDocument xmlDoc, XsdOverride xsdo, string unaryType)
            {
                XElement root = xmlDoc.Root;
                XNamespace ns = root.Name.Namespace;

                //
                // Add complexType if not there
                //
                var getType = xmlDoc.Elements().Descendants().Where(node => node.Name.LocalName.Equals("complexType")
                                                                    && node.HasAttributes && (string)node.Attribute("name") == xsdo.TargetElement);
                // The existence check runs before the second query below, which searches again so
                // that a newly created type is found.
                if (getType.Count() == 0)
                {
                    //<xs:complexType name="cdmlunaryAggregate">
                    //  <xs:choice>
                    //      <xs:element name='people3d' type='cdml:unary' minOccurs='0' />
                    //      <xs:element name='healthhin' type='cdml:unary' minOccurs='0' />

                    XElement newType = new XElement(ns + "complexType");
                    newType.SetAttributeValue("name", xsdo.TargetElement);
                    XElement newChoice = new XElement(ns + "choice");
                    newType.Add(newChoice);
                    // A new type is appended as the last child of the schema root.
                    root.Add(newType);
                }
                // Now get it again


                var newtypes = xmlDoc.Elements().Descendants().Where(node => node.Name.LocalName.Equals("complexType")
                                                                    && node.HasAttributes && (string)node.Attribute("name") == xsdo.TargetElement);

                // Elements yields every direct child of each matching type, not only choice nodes,
                // so whatever child an existing type has, such as a sequence, receives the
                // element; repeating a row adds a duplicate.
                IEnumerable<XElement> xeNew = newtypes.Elements();
                foreach (XElement enumNode in xeNew)
                {
                    XElement nEnum = new XElement(ns + "element");
                    nEnum.SetAttributeValue("name", xsdo.NewValue);
                    nEnum.SetAttributeValue("type", unaryType);
                    nEnum.SetAttributeValue("minOccurs", "0");
                    enumNode.Add(nEnum);

                }


            }



            /// <summary>
            /// Ensures a simpleType named TargetElement exists, creating it with a string
            /// restriction if needed, then adds an enumeration facet with value NewValue under each
            /// direct child of every simpleType of that name.
            /// </summary>
            static void addXSDRestriction(XDocument xmlDoc, XsdOverride xsdo)
            {
                XElement root = xmlDoc.Root;
                XNamespace ns = root.Name.Namespace;

                //<xs:simpleType name="HhClassId">
                //   <xs:restriction base="xs:string" />
                // </xs:simpleType> 


                //
                // Add simpleType if it isn't there
                //
                var getType = xmlDoc.Elements().Descendants().Where(node => node.Name.LocalName.Equals("simpleType")
                                    && node.HasAttributes && (string)node.Attribute("name") == xsdo.TargetElement);
                if (getType.Count() == 0)
                {
                    XElement newRest = new XElement(ns + "restriction");
                    // The base is built from the prefix bound to the root's namespace: with prefix
                    // xs it becomes "xs:string"; if that namespace is the default one, the prefix
                    // is null, the concatenation gives ":string", and TrimStart leaves "string".
                    newRest.SetAttributeValue("base", (root.GetPrefixOfNamespace(ns) + ":string").TrimStart(':'));
                    XElement newSimpType = new XElement(ns + "simpleType");
                    newSimpType.SetAttributeValue("name", xsdo.TargetElement);
                    newSimpType.Add(newRest);
                    root.Add(newSimpType);
                }



                var simpTypes = xmlDoc.Elements().Descendants().Where(node => node.Name.LocalName.Equals("simpleType")
                                    && node.HasAttributes && (string)node.Attribute("name") == xsdo.TargetElement);
                IEnumerable<XElement> xeSimpTypes = simpTypes.Elements();
                // Values are not checked against existing facets, so repeating a row gives a
                // repeated enumeration.
                foreach (XElement enumNode in xeSimpTypes)
                {
                    XElement nEnum = new XElement(ns + "enumeration");
                    nEnum.SetAttributeValue("value", xsdo.NewValue);
                    enumNode.Add(nEnum);

                }


            }

            /// <summary>
            /// Adds a root-level node of kind NewValue named TargetElement unless a complexType of
            /// that name already exists anywhere. A complexType is given an empty sequence for
            /// later addElement rows. The existence check looks only at complexType names, so
            /// repeating a row of another kind, such as simpleType, adds a second node.
            /// </summary>
            static void addType(XDocument xmlDoc, XsdOverride xsdo)
            {
                XElement root = xmlDoc.Root;
                XNamespace ns = root.Name.Namespace;


                var getType = xmlDoc.Elements().Descendants().Where(node => node.Name.LocalName.Equals("complexType")
                                                                    && node.HasAttributes && (string)node.Attribute("name") == xsdo.TargetElement);
                if (getType.Count() == 0)
                {
                    XElement newType = new XElement(ns + xsdo.NewValue);
                    newType.SetAttributeValue("name", xsdo.TargetElement);
                    if (xsdo.NewValue == "complexType")
                    {
                        XElement mySeq = new XElement(ns + "sequence");
                        newType.Add(mySeq);

                    }
                    root.Add(newType);
                }

            }
        }
    }
