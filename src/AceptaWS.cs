/*
 * Builds SOAP envelopes by joining strings, posts them over HTTP to document and person web
 * services, and returns the raw reply or values parsed from it. The upload methods read public
 * properties on the instance: docB64, rutTrabajador, tipodocto, descripcion, rutJefe and
 * dosfirmantespersonal. Callers must therefore set these before calling SubirDocumento or
 * SubirDocumentoDEC4. SubirDocumento and FirmarDocumento read their endpoint from the appSettings
 * key urlWSDocs, the person lookup reads urlWSPersona, and SubirDocumentoDEC4 takes its URL as an
 * argument. Each request method writes the HTTP status and body to the console and rethrows any
 * exception after printing its message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Security;
using System.Configuration;
using System.Windows.Forms;
using LeerDirectorio;


/// <summary>
/// The request methods only read the instance's properties and never change them, so values stay in
/// place across calls until a caller overwrites them.
/// </summary>
class AceptaWS
{
    /// <summary>
    /// Inserted into Archivo64 or Archivo without escaping. This is sound only if the value really
    /// is Base64 text, because that alphabet (letters, digits, +, / and =) has no XML-special
    /// characters.
    /// </summary>
    public string docB64 { get; set; }
    public List<string> firmantes { get; set; }
    /// <summary>
    /// Escaped before each use. In SubirDocumento it becomes the signer's Rut. In
    /// SubirDocumentoDEC4 it becomes the first signer's Rol and is also appended to the file name.
    /// </summary>
    public string rutTrabajador { get; set; }

    /// <summary>
    /// Sends a wsAddDoc request under urn:wsdocs with tipodocto as both file name and description
    /// and a single Firmas entry for rutTrabajador. It returns the response body as text without
    /// parsing it.
    /// </summary>
    public string SubirDocumento()
    {
        string AceptaUserWS = "<WS_USER>";
        string AceptaPasswordWS = "<WS_PASSWORD>";
        string institucion = "DEMO";
        string tamDoc = "";
        // If the key is absent the value is null, so WebRequest.Create throws; that exception is
        // caught below, printed and rethrown.
        string URI = ConfigurationManager.AppSettings["urlWSDocs"];

        string myParameters;
        myParameters = "<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:urn='urn:wsdocs'><soapenv:Header/>";
        myParameters += "<soapenv:Body>";
        myParameters += "<urn:wsAddDoc soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>";
        myParameters += "<Req xsi:type='urn:CAddDocsReq'>";
        myParameters += "<wsUsuario>" + AceptaUserWS + "</wsUsuario>";
        myParameters += "<wsClave>" + AceptaPasswordWS + "</wsClave>";
        // SecurityElement.Escape turns <, >, &, " and ' into entities so free text cannot break
        // the envelope; for example "A&B" is sent as "A&amp;B".
        myParameters += "<NombreArchivo>" + SecurityElement.Escape(tipodocto) + "</NombreArchivo>";
        myParameters += "<Institucion>" + institucion + "</Institucion>";
        myParameters += "<Doc xsi:type='urn:CDocUpdate'>";
        myParameters += "<Reemplazable>0</Reemplazable>";
        myParameters += "<Visible>1</Visible>";
        myParameters += "<Descrip>" + SecurityElement.Escape(tipodocto) + "</Descrip>";
        myParameters += "<CodPadre/>";
        myParameters += "<Metadata/>";
        myParameters += "<MetaTag/>";
        myParameters += "<Rut>0011111111-1</Rut>";
        myParameters += "<Sistema>" + institucion + "</Sistema>";
        myParameters += "<Tamano>" + tamDoc + "</Tamano>";
        myParameters += "<Archivo64>" + docB64 + "</Archivo64>";
        myParameters += "<md5/>";
        myParameters += "<Tipo>pdf</Tipo>";
        myParameters += "<MimeType>application/pdf</MimeType>";
        myParameters += "<CodLugar/>";
        myParameters += "<LastY>0</LastY>";
        myParameters += "<nFirmados>0</nFirmados>";
        myParameters += "<Firmas xsi:type='urn:CFirmante'>";
        myParameters += "<Rut>" + SecurityElement.Escape(rutTrabajador) + "</Rut>";
        myParameters += "<NroAudit/>";
        myParameters += "<FechaFirma/>";
        myParameters += "<email/>";
        myParameters += "<Titulo>Ejecutivo</Titulo>";
        myParameters += "<FlagMails>0</FlagMails>";
        myParameters += "<NoFirma>0</NoFirma>";
        myParameters += "<Visado>0</Visado>";
        myParameters += "<RolFirmante/>";
        myParameters += "<PaisFirmante/>";
        myParameters += "<Institucion/>";
        myParameters += "<Lugar/>";
        myParameters += "</Firmas>";
        myParameters += "</Doc>";
        myParameters += "</Req>";
        myParameters += "</urn:wsAddDoc>";
        myParameters += "</soapenv:Body>";
        myParameters += "</soapenv:Envelope>";
        // Every failure here, such as a DNS error, an HTTP error status surfacing as WebException
        // or a stream error, is printed and then rethrown with its stack trace intact.
        try
        {
            //Emitir la solicitud al Servidor WS
            WebRequest myReq = WebRequest.Create(URI);
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be the UTF-8 byte count, not the character count: "ñ" is one char
            // but two bytes, so using the string length would cut off the end of the body.
            byte[] dataStream = Encoding.UTF8.GetBytes(myParameters);
            myReq.ContentLength = dataStream.Length;
            // The body must be fully written and the stream closed before GetResponse, which
            // finishes the request and waits for the server's reply.
            var newStream = myReq.GetRequestStream();
            newStream.Write(dataStream, 0, dataStream.Length);
            newStream.Close();
            WebResponse myResp = myReq.GetResponse();
            // The cast requires an http or https URI; any other scheme yields a non-HTTP response
            // and the cast throws InvalidCastException, which the catch rethrows.
            Console.WriteLine(((System.Net.HttpWebResponse)(myResp)).StatusDescription);
            newStream = myResp.GetResponseStream();
            StreamReader sr = new StreamReader(newStream);
            String result = sr.ReadToEnd();
            Console.WriteLine(result);
            sr.Close();
            newStream.Close();
            myResp.Close();
            return result;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            throw;
        }
    }

    /// <summary>
    /// Sends a wsAddDoc request under urn:wsdocs4 to the given URL and returns the raw response
    /// body. The Firmas list is assembled in order: the worker first with Orden 1, then rutJefe
    /// with Orden 2 when dosfirmantespersonal is true, or otherwise a fixed role entry unless
    /// tipodocto is "AYUDANORTE", and finally a shared-role entry in every case.
    /// </summary>
    public string SubirDocumentoDEC4(string urlWSAmbiente)
    {
        String URI = urlWSAmbiente;
        string myParameters;
        myParameters = "<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:urn='urn:wsdocs4' >";
        myParameters += "<soapenv:Header/><soapenv:Body><urn:wsAddDoc soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>";
        myParameters += "<ReqAdd xsi:type='urn:CAddDocsReq'>";
        myParameters += "<wsUsuario xsi:type='xsd:string'><WS_USER></wsUsuario>";
        myParameters += "<wsClave xsi:type='xsd:string'><WS_PASSWORD></wsClave>";
        myParameters += "<Doc xsi:type='urn:CDocBas'>";
        myParameters += "<CodPais xsi:type='xsd:string'>CL</CodPais>";
        myParameters += "<Institucion xsi:type='xsd:string'>ALNORIX</Institucion>";
        myParameters += "<CodTipo xsi:type='xsd:string'>" + SecurityElement.Escape(tipodocto) + "</CodTipo>";
        // The description and the worker's Rut are joined with a space and escaped as one string;
        // for example "Anexo" and "1-9" give the file name "Anexo 1-9".
        myParameters += "<NomArchivo xsi:type='xsd:string'>" + SecurityElement.Escape(descripcion + " " + rutTrabajador) + "</NomArchivo>";
        myParameters += "<CodPaisCreador xsi:type='xsd:string'>CL</CodPaisCreador>";
        myParameters += "<RutCreador xsi:type='xsd:string'>11111111-1</RutCreador>";
        myParameters += "</Doc>";
        myParameters += "<Info xsi:type='urn:CDocInfo'>";
        myParameters += "<CodigoDoc xsi:type='xsd:string'></CodigoDoc>";
        myParameters += "<Descrip xsi:type='xsd:string'>" + SecurityElement.Escape(descripcion) + "</Descrip>";
        myParameters += "<Metadata xsi:type='xsd:string'></Metadata>";
        myParameters += "<MetaTag xsi:type='xsd:string'></MetaTag>";
        myParameters += "<MimeType xsi:type='xsd:string'>application/pdf</MimeType>";
        myParameters += "<CodLugar xsi:type='xsd:string'>CL</CodLugar>";
        myParameters += "<Estado>0</Estado>";
        myParameters += "<Tamano xsi:type='xsd:long'>0</Tamano>";
        myParameters += "<Archivo xsi:type='xsd:base64Binary'>" + docB64 + "</Archivo>";
        myParameters += "<NomEmpresa xsi:type='xsd:string'>ALNORIX</NomEmpresa>";
        myParameters += "<RutHolding xsi:type='xsd:string'></RutHolding>";
        myParameters += "<RutEmpresa xsi:type='xsd:long'></RutEmpresa>";
        myParameters += "<xslVista xsi:type='xsd:base64Binary'></xslVista>";
        myParameters += "<Reserved>0</Reserved>";
        myParameters += "<LastY>0</LastY>";
        myParameters += "<nFirmados>0</nFirmados>";
        myParameters += "<Firmas xsi:type='urn:CFirmante'>";
        // The worker's Rut is placed in Rol while the Rut element below is left empty.
        myParameters += "<Rol xsi:type='xsd:string'>" + SecurityElement.Escape(rutTrabajador) + "</Rol>";
        myParameters += "<CodPaisRut xsi:type='xsd:string'>CL</CodPaisRut>";
        myParameters += "<Rut xsi:type='xsd:string'></Rut>";
        myParameters += "<EstadoFirma>0</EstadoFirma>";
        myParameters += "<TipoFirma>0</TipoFirma>";
        myParameters += "<Institucion xsi:type='xsd:string'>(personal)</Institucion>";
        myParameters += "<CodLugar xsi:type='xsd:string'>CL</CodLugar>";
        myParameters += "<Orden>1</Orden>";
        myParameters += "</Firmas>";
        // When true, rutJefe must be set. Escape returns null for a null input, so the
        // concatenation would send an empty Rol.
        if (dosfirmantespersonal)
        {
            myParameters += "<Firmas xsi:type='urn:CFirmante'>";
            myParameters += "<Rol xsi:type='xsd:string'>" + SecurityElement.Escape(rutJefe) + "</Rol>";
            myParameters += "<CodPaisRut xsi:type='xsd:string'>CL</CodPaisRut>";
            myParameters += "<Rut xsi:type='xsd:string'></Rut>";
            myParameters += "<EstadoFirma>0</EstadoFirma>";
            myParameters += "<TipoFirma>0</TipoFirma>";
            myParameters += "<Institucion xsi:type='xsd:string'>(personal)</Institucion>";
            myParameters += "<CodLugar xsi:type='xsd:string'>CL</CodLugar>";
            myParameters += "<Orden>2</Orden>";
            myParameters += "</Firmas>";
        }
        else
        {
            // An exact, case-sensitive comparison: "ayudanorte" or a null tipodocto still adds the
            // role entry, and only the exact value "AYUDANORTE" skips it.
            if(tipodocto!="AYUDANORTE")
            {
                myParameters += "<Firmas xsi:type='urn:CFirmante'>";
                myParameters += "<Rol xsi:type='xsd:string'>GerenteRRHH</Rol>";
                myParameters += "<CodPaisRut xsi:type='xsd:string'>CL</CodPaisRut>";
                myParameters += "<Rut xsi:type='xsd:string'></Rut>";
                myParameters += "<EstadoFirma>0</EstadoFirma>";
                myParameters += "<TipoFirma>0</TipoFirma>";
                myParameters += "<Institucion xsi:type='xsd:string'>ALNORIX</Institucion>";
                myParameters += "<CodLugar xsi:type='xsd:string'>CL</CodLugar>";
                myParameters += "</Firmas>";
            }
        }
        // Appended in every branch, so the request carries two or three Firmas entries; for
        // example, with the flag false and tipodocto "AYUDANORTE" it carries only the worker entry
        // and this one.
        myParameters += "<Firmas xsi:type='urn:CFirmante'>";
        myParameters += "<Rol xsi:type='xsd:string'>Compartido</Rol>";
        myParameters += "<CodPaisRut xsi:type='xsd:string'>CL</CodPaisRut>";
        myParameters += "<Rut xsi:type='xsd:string'></Rut>";
        myParameters += "<EstadoFirma>4</EstadoFirma>";
        myParameters += "<TipoFirma>5</TipoFirma>";
        myParameters += "<Institucion xsi:type='xsd:string'>ALNORIX</Institucion>";
        myParameters += "<CodLugar xsi:type='xsd:string'>CL</CodLugar>";
        myParameters += "</Firmas>";
        myParameters += "</Info></ReqAdd></urn:wsAddDoc></soapenv:Body></soapenv:Envelope>";
        try
        {
            //Emitir la solicitud al Servidor WS
            WebRequest myReq = WebRequest.Create(URI);
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            byte[] dataStream = Encoding.UTF8.GetBytes(myParameters);
            myReq.ContentLength = dataStream.Length;
            var newStream = myReq.GetRequestStream();
            newStream.Write(dataStream, 0, dataStream.Length);
            newStream.Close();
            WebResponse myResp = myReq.GetResponse();
            Console.WriteLine(((System.Net.HttpWebResponse)(myResp)).StatusDescription);
            newStream = myResp.GetResponseStream();
            StreamReader sr = new StreamReader(newStream);
            String result = sr.ReadToEnd();
            Console.WriteLine(result);
            sr.Close();
            newStream.Close();
            myResp.Close();
            return result;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            throw;
        }
    }

    /// <summary>
    /// Posts a wsAddFirma request built only from fixed values, without reading any instance
    /// property, then reads CResultado from the reply. It returns 0 when that element's text is
    /// exactly "0" and 1 otherwise.
    /// </summary>
    public int FirmarDocumento()
    {
        string URI = ConfigurationManager.AppSettings["urlWSDocs"];
        string myParameters;

        myParameters = "<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:urn='urn:wsdocs'>";
        myParameters += "<soapenv:Header/>";
        myParameters += "<soapenv:Body>";
        myParameters += "<urn:wsAddFirma soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>";
        myParameters += "<ReqAddFirm xsi:type='urn:CFirmaReq'>";
        myParameters += "<wsUsuario><FIRMA_WS_USER></wsUsuario>";
        myParameters += "<wsClave><FIRMA_WS_PASSWORD></wsClave>";
        myParameters += "<CodigoDoc>T4800050F5Epdf</CodigoDoc>";
        myParameters += "<Version>0</Version>";
        myParameters += "<Rut>22222222-2</Rut>";
        myParameters += "<NroAudit xsi:type='xsd:string'>AAAA-BBBB-CCCC-DDDD</NroAudit>";
        myParameters += "<email/>";
        myParameters += "<FlagMails>0</FlagMails>";
        myParameters += "<NoFirma>987</NoFirma>";
        myParameters += "<Visado>0</Visado>";
        myParameters += "<RolFirmante/>";
        myParameters += "<PaisFirmante/>";
        myParameters += "<Institucion/>";
        myParameters += "<Lugar/>";
        myParameters += "</ReqAddFirm>";
        myParameters += "</urn:wsAddFirma>";
        myParameters += "</soapenv:Body>";
        myParameters += "</soapenv:Envelope>";
        try
        {
            //Emitir la solicitud al Servidor WS
            WebRequest myReq = WebRequest.Create(URI);
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            byte[] dataStream = Encoding.UTF8.GetBytes(myParameters);
            myReq.ContentLength = dataStream.Length;
            var newStream = myReq.GetRequestStream();
            newStream.Write(dataStream, 0, dataStream.Length);
            newStream.Close();
            WebResponse myResp = myReq.GetResponse();
            Console.WriteLine(((System.Net.HttpWebResponse)(myResp)).StatusDescription);
            newStream = myResp.GetResponseStream();
            StreamReader sr = new StreamReader(newStream);
            String result = sr.ReadToEnd();
            Console.WriteLine(result);
            sr.Close();
            newStream.Close();
            myResp.Close();

            XmlDocument xmlSalida = new XmlDocument();
            // A null resolver stops the parser from fetching DTDs or external entities named in
            // the server's reply.
            xmlSalida.XmlResolver = null;
            // A body that is not well-formed XML makes LoadXml throw XmlException, which the catch
            // prints and rethrows.
            xmlSalida.LoadXml(result);
            // Item(0) is null when no CResultado element exists, and the ?. then yields null. Null
            // is not "0", so the method returns 1; a value with surrounding spaces such as " 0"
            // also returns 1.
            string respuestaFirma = xmlSalida.GetElementsByTagName("CResultado").Item(0)?.InnerText;

            if (respuestaFirma != "0")
                return 1; //Error al obtener la respuesta del servidor
            else
                return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            throw;
        }
    }

    /// <summary>
    /// Escaped and sent as the file name and description by SubirDocumento and as CodTipo by
    /// SubirDocumentoDEC4; it also chooses whether the role entry is added.
    /// </summary>
    public string tipodocto { get; set; }
    /// <summary>
    /// Used by SubirDocumentoDEC4 both on its own as Descrip and as the first part of the file
    /// name.
    /// </summary>
    public string descripcion { get; set; }
    /// <summary>
    /// Read only by SubirDocumentoDEC4, and only when dosfirmantespersonal is true.
    /// </summary>
    public string rutJefe { get; set; }
    /// <summary>
    /// Defaults to false, which takes the fixed-role branch in SubirDocumentoDEC4.
    /// </summary>
    public bool dosfirmantespersonal { get; set; }
    /// <summary>
    /// Asks the person service about the given Rut and returns a two-item list: the first EMail
    /// element's text at index 0 and the first EMailCorp element's text at index 1.
    /// </summary>
    public List<string> WSPersonaAlnorixDEC4(string _rutTrabajador)
    {
        string AceptaUserWS = "<WS_USER>";
        string AceptaPasswordWS = "<WS_PASSWORD>";
        string URI = ConfigurationManager.AppSettings["urlWSPersona"];
        string myParameters;
        myParameters = "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:wspersona\">";
        myParameters += "<soapenv:Header/>";
        myParameters += "<soapenv:Body>";
        myParameters += "<urn:wspersona soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">";
        myParameters += "<Req xsi:type=\"urn:CPersonaReq\">";
        myParameters += "<wsUsuario>" + AceptaUserWS + "</wsUsuario>";
        myParameters += "<wsClave>" + AceptaPasswordWS + "</wsClave>";
        myParameters += "<Pais>CHILE</Pais>";
        // Uses the argument rather than the rutTrabajador property, so the lookup does not depend
        // on the instance state.
        myParameters += "<Rut>" + SecurityElement.Escape(_rutTrabajador) + "</Rut>";
        myParameters += "<Institucion>ALNORIX</Institucion>";
        myParameters += "</Req>";
        myParameters += "</urn:wspersona>";
        myParameters += "</soapenv:Body>";
        myParameters += "</soapenv:Envelope>";
        try
        {
            //Emitir la solicitud al Servidor WS
            WebRequest myReq = WebRequest.Create(URI);
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            byte[] dataStream = Encoding.UTF8.GetBytes(myParameters);
            myReq.ContentLength = dataStream.Length;
            var newStream = myReq.GetRequestStream();
            newStream.Write(dataStream, 0, dataStream.Length);
            newStream.Close();
            WebResponse myResp = myReq.GetResponse();
            Console.WriteLine(((System.Net.HttpWebResponse)(myResp)).StatusDescription);
            newStream = myResp.GetResponseStream();
            StreamReader sr = new StreamReader(newStream);
            String result = sr.ReadToEnd();
            Console.WriteLine(result);
            sr.Close();
            newStream.Close();
            myResp.Close();

            XmlDocument xmlSalida = new XmlDocument();
            xmlSalida.XmlResolver = null;
            xmlSalida.LoadXml(result);
            // Unlike FirmarDocumento there is no ?. here, so a reply missing EMail or EMailCorp
            // throws NullReferenceException, which is printed and rethrown.
            string emailC = xmlSalida.GetElementsByTagName("EMail").Item(0).InnerText;
            string emailCorp = xmlSalida.GetElementsByTagName("EMailCorp").Item(0).InnerText;

            // A returned list always holds exactly two items in fixed order; an empty element adds
            // "" rather than being skipped.
            List<string> emails = new List<string>();
            emails.Add(emailC);
            emails.Add(emailCorp);
            return emails;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            throw;
        }
    }
}
