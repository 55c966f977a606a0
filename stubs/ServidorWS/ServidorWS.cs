// Stand-in for the document (DEC and DEC4) and person web services that AceptaWS calls,
// which cannot be had here. It answers wsAddDoc, wsAddFirma and wspersona over HTTP,
// keeping the documents, their signers and the people in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

public class ServidorWS
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string carpeta;

    public ServidorWS(string prefijo, string carpeta)
    {
        this.carpeta = carpeta;
        listener.Prefixes.Add(prefijo);
        listener.Start();
    }

    static void Main(string[] args)
    {
        new ServidorWS(args[0], args[1]).Atender();
    }

    public void Atender()
    {
        while (true)
        {
            HttpListenerContext contexto = listener.GetContext();
            string cuerpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
            byte[] respuesta = Encoding.UTF8.GetBytes(Responder(cuerpo));
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = respuesta.Length;
            contexto.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
            contexto.Response.Close();
        }
    }

    private string Responder(string cuerpo)
    {
        try
        {
            Match operacion = Regex.Match(cuerpo, @"<\w+:(wsAddDoc|wsAddFirma|wspersona)[\s>]");
            switch (operacion.Groups[1].Value)
            {
                case "wsAddDoc": return AgregarDocumento(cuerpo);
                case "wsAddFirma": return AgregarFirma(cuerpo);
                case "wspersona": return BuscarPersona(cuerpo);
                default: return Respuesta(1, "Operacion desconocida");
            }
        }
        catch (Exception e)
        {
            return Respuesta(99, e.Message);
        }
    }

    private string AgregarDocumento(string cuerpo)
    {
        // DEC lleva el documento en Archivo64 y los firmantes por Rut; DEC4, en Archivo y por Rol.
        bool dec = Valores(cuerpo, "Archivo64").Any();
        byte[] documento;
        try
        {
            documento = Convert.FromBase64String(Valores(cuerpo, dec ? "Archivo64" : "Archivo").FirstOrDefault() ?? "");
        }
        catch (FormatException)
        {
            return Respuesta(2, "El documento no es base64");
        }
        if (documento.Length == 0)
        {
            return Respuesta(2, "El documento viene vacio");
        }
        List<string> firmantes = Valores(cuerpo, "Firmas")
            .Select(firma => Texto(Valores(firma, dec ? "Rut" : "Rol").FirstOrDefault()))
            .ToList();
        string codigo;
        do
        {
            codigo = "T" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper() + "pdf";
        }
        while (File.Exists(Path.Combine(carpeta, codigo + ".firmas")));
        File.WriteAllBytes(Path.Combine(carpeta, codigo + ".pdf"), documento);
        File.WriteAllLines(Path.Combine(carpeta, codigo + ".firmas"), firmantes);
        File.WriteAllText(Path.Combine(carpeta, codigo + ".descrip"), Texto(Valores(cuerpo, "Descrip").FirstOrDefault()));
        return Respuesta(0, "Documento agregado", "<CodigoDoc>" + codigo + "</CodigoDoc>");
    }

    private string AgregarFirma(string cuerpo)
    {
        string archivo = Path.Combine(carpeta, Texto(Valores(cuerpo, "CodigoDoc").First()) + ".firmas");
        if (!File.Exists(archivo))
        {
            return Respuesta(3, "El documento no existe");
        }
        string rut = Texto(Valores(cuerpo, "Rut").First());
        string[] firmantes = File.ReadAllLines(archivo);
        int i = Array.FindIndex(firmantes, linea => linea.Split(';')[0] == rut);
        if (i < 0)
        {
            return Respuesta(4, "El rut no es firmante del documento");
        }
        if (firmantes[i].Contains(";"))
        {
            return Respuesta(5, "El rut ya firmo el documento");
        }
        firmantes[i] += ";" + Texto(Valores(cuerpo, "NroAudit").First());
        File.WriteAllLines(archivo, firmantes);
        return Respuesta(0, "Firma agregada");
    }

    private string BuscarPersona(string cuerpo)
    {
        string rut = Texto(Valores(cuerpo, "Rut").First());
        string[] persona = File.ReadAllLines(Path.Combine(carpeta, "personas.txt"))
            .Select(linea => linea.Split(';'))
            .FirstOrDefault(campos => campos[0] == rut);
        if (persona == null)
        {
            return Respuesta(6, "Rut no encontrado");
        }
        return Respuesta(0, "Persona encontrada",
            "<EMail>" + SecurityElement.Escape(persona[1]) + "</EMail><EMailCorp>" + SecurityElement.Escape(persona[2]) + "</EMailCorp>");
    }

    // Los pedidos no son XML bien formado: los valores se toman por nombre de etiqueta.
    private static IEnumerable<string> Valores(string texto, string etiqueta)
    {
        return Regex.Matches(texto, "<" + etiqueta + @"(\s[^>]*)?>(.*?)</" + etiqueta + ">", RegexOptions.Singleline)
            .Cast<Match>()
            .Select(m => m.Groups[2].Value);
    }

    // El texto de un valor, leido como XML: sus entidades se resuelven y un '&' o '<' suelto es un error.
    private static string Texto(string valor)
    {
        XmlDocument xml = new XmlDocument();
        xml.LoadXml("<v>" + valor + "</v>");
        return xml.DocumentElement.InnerText;
    }

    private static string Respuesta(int resultado, string glosa, string campos = "")
    {
        return "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><Respuesta>"
            + "<CResultado>" + resultado + "</CResultado><Glosa>" + SecurityElement.Escape(glosa) + "</Glosa>" + campos
            + "</Respuesta></soapenv:Body></soapenv:Envelope>";
    }
}
