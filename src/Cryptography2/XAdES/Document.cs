/*
 * Validates an XML file against the XML-DSig core and XAdES schemas, which are kept as string
 * resources, and maps document statuses to Polish display labels. Verify resets the shared static
 * status to Valid, loads both schemas, then reads the whole file through a schema-validating
 * reader. During this, the static event handler lowers the status to NotValid for any reported
 * problem except those whose exception text mentions ENVELOPE. Each call overwrites the status
 * left by the previous one.
 */
namespace Cryptography2.XAdES
{
   using System;
   using System.Xml;
   using System.Net;
   using System.Windows.Forms;
   using System.Xml.Schema;
   using System.IO;
   using CyvoDor.Properties;

   public class Document
   {
      /// <summary>
      /// Result of the current Verify call, written by both Verify and the event handler.
      /// </summary>
      static XmlSchemaStatus xmlSchemaStatus;

      static void ValidationEventHandler ( object sender, ValidationEventArgs e )
      {
         // Problems whose exception text contains ENVELOPE in any letter case are ignored and
         // leave the status unchanged.
         if ( !e.Exception.Message.ToUpper ( ).Contains ( "ENVELOPE" ) )
         {
            MessageBox.Show ( e.Message, 
                              "Weryfikacja formatu i składni dokumentu",
                              MessageBoxButtons.OK, 
                              MessageBoxIcon.Hand );

            xmlSchemaStatus = XmlSchemaStatus.NotValid;
         }
      }

      public static XmlSchemaStatus Verify ( string file, System.Net.WebProxy proxy )
      {
         xmlSchemaStatus = XmlSchemaStatus.Valid;

         XmlReader xmlReader = new XmlTextReader ( file );

         XmlValidatingReader validator = new XmlValidatingReader ( xmlReader );

         validator.ValidationType = ValidationType.Schema;

         try
         {
            // Problems reported while either schema is read also reach the handler; a NotValid
            // status from there skips the document read below.
            validator.Schemas.Add ( XmlSchema.Read ( new StringReader ( Resources.xmldsigCoreSchema ), new ValidationEventHandler ( ValidationEventHandler ) ) );

            validator.Schemas.Add ( XmlSchema.Read ( new StringReader ( Resources.XAdES ), new ValidationEventHandler ( ValidationEventHandler ) ) );
         }
         catch
         {
            // Any exception while loading a schema is turned into SchemaNotAvailable instead of
            // being thrown to the caller.
            xmlSchemaStatus = XmlSchemaStatus.SchemaNotAvailable;
         }

         if ( xmlSchemaStatus == XmlSchemaStatus.Valid )
         {
            validator.ValidationEventHandler += new ValidationEventHandler ( ValidationEventHandler );

            // The loop body is empty because reading to the end is what raises the validation
            // events.
            while ( validator.Read ( ) )
            {
            }
         }

         validator.Close ( );

         // Return a flag that determines whether the validation is
         // performed sucessfully or not.
         return xmlSchemaStatus;
      }

      public static string StatusFriendlyName ( DocumentStatus status )
      {
         string ret = string.Empty;

         switch ( status )
         {
            case DocumentStatus.Valid:
               ret = "Poprawnie zweryfikowany";
               break;

            case DocumentStatus.Incomplete:
               ret = "Niekompletnie zweryfikowany";
               break;

            case DocumentStatus.NotValid:
               ret = "Negatywnie zweryfikowany";
               break;
         }

         // Any status other than the three handled above yields an empty string.
         return ret;
      }
   }
}
