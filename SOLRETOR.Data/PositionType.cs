using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
namespace SOLRETOR.Data {
	/// <summary>
	/// Defines position type and ID
	/// </summary>   	
   public class PositionType : IXmlSerializable
   {   
      /// <summary>
      /// Gets name of position type
      /// </summary>
      public string TypeName { get; private set; }
      /// <summary>
      /// Gets or sets ID of position type
      /// </summary>
      public int TypeID { get; set; }

      /// <summary>
      /// Get or set technical notes for position type
      /// </summary>
      public string TechnicalNotesLink { get; set; }

      /// <summary>
      /// Returning null is what IXmlSerializable expects when no schema is supplied.
      /// </summary>
      public XmlSchema GetSchema()
      {
         return null;         
      }

      public void ReadXml(XmlReader reader)
      {
         // If the reader is not on a PositionType element, nothing is consumed. The constructor
         // defaults (empty name, ID -1) remain.
         if (reader.MoveToContent() != System.Xml.XmlNodeType.Element || reader.LocalName != "PositionType")                        
         {
            return;
         }
         
         // A missing attribute yields null here, unlike the constructors, which use empty strings.
         TypeName = reader["TypeName"];
         TechnicalNotesLink = reader["TechnicalNotesLink"];
         // If TypeID is missing this throws ArgumentNullException, and if it is not an integer it
         // throws FormatException.
         TypeID = int.Parse(reader["TypeID"]);         
         // Only the start tag is read past, so the element is expected to carry its data in
         // attributes alone.
         reader.Read();
      }
            
      public void WriteXml(XmlWriter writer)
      {
         // These attribute names must match the ones ReadXml reads, or a round trip loses values.
         writer.WriteAttributeString("TypeName", TypeName);
         writer.WriteAttributeString("TypeID",TypeID.ToString());
         writer.WriteAttributeString("TechnicalNotesLink", TechnicalNotesLink);
      }
      /// <summary>
      /// Initializes position type as unknown
      /// </summary>
      public PositionType()
      {
         TypeName = string.Empty;
         // -1 marks a position type that is not yet known.
         TypeID = -1;
         TechnicalNotesLink = string.Empty;
      }

      /// <summary>
      /// Initiailizes extension type by already known properties
      /// </summary>
      /// <param name="typeName">position type name</param>
      /// <param name="typeID">position type id</param>
      public PositionType(string typeName, int typeID)
      {
         TypeName = typeName;
         TypeID = typeID;
         TechnicalNotesLink = string.Empty;
      }
      /// <summary>
      /// Initializes extension type by already known properties
      /// </summary>
      /// <param name="typeName">position type name</param>
      /// <param name="typeID">position type id</param>
      /// <param name="technicalNotesLink">technical notes link</param>
      public PositionType(string typeName, int typeID, string technicalNotesLink)
      {
         TypeName = typeName;
         TypeID = typeID;
         TechnicalNotesLink = technicalNotesLink;
      }

      /// <summary>
      /// Returns TypeName
      /// </summary>
      /// <returns></returns>
      public override string ToString()
      {
         return TypeName;
      }
   }
}
