/*
 * xUnit tests that drive AceptaWS against an HTTP service running in the same process, then check
 * the files that service wrote to a temporary folder. One Servicio fixture is shared by every test
 * in the class: it creates the folder and starts ServidorWS on a background thread. Results are
 * found through the CodigoDoc returned in each response.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace LeerDirectorio.Tests
{
    public class AceptaWSTests : IClassFixture<AceptaWSTests.Servicio>
    {
        public class Servicio
        {
            public readonly string Carpeta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            public Servicio()
            {
                Directory.CreateDirectory(Carpeta);
                // GetLeftPart keeps only the scheme, host and port of urlWSDocs. The slash is
                // appended because HttpListener rejects prefixes that do not end in one.
                string prefijo = new Uri(ConfigurationManager.AppSettings["urlWSDocs"]).GetLeftPart(UriPartial.Authority) + "/";
                // IsBackground lets the test run end even though Atender never returns.
                new Thread(new ServidorWS(prefijo, Carpeta).Atender) { IsBackground = true }.Start();
            }
        }

        private readonly string carpeta;

        public AceptaWSTests(Servicio servicio)
        {
            carpeta = servicio.Carpeta;
        }

        /// <summary>
        /// When a response has no CodigoDoc, Item(0) is null and reading InnerText throws, so a
        /// failed upload fails the test here.
        /// </summary>
        private string Archivo(string respuesta, string extension)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(respuesta);
            return Path.Combine(carpeta, xml.GetElementsByTagName("CodigoDoc").Item(0).InnerText + extension);
        }

        [Fact]
        public void SubirDocumentoGuardaElPdfConElTrabajadorComoFirmante()
        {
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4 contrato");
            AceptaWS acepta = new AceptaWS { docB64 = Convert.ToBase64String(pdf), rutTrabajador = "12345678-5", tipodocto = "CONTRATO" };

            string respuesta = acepta.SubirDocumento();

            Assert.Equal(pdf, File.ReadAllBytes(Archivo(respuesta, ".pdf")));
            // The .firmas file holds one line per signer, and this one holds only the worker's
            // RUT.
            Assert.Equal(new[] { "12345678-5" }, File.ReadAllLines(Archivo(respuesta, ".firmas")));
        }

        /// <summary>
        /// The expected lists are the Rol values sent in each Firmas block. A given boss follows
        /// the worker, CONTRATO without a boss adds GerenteRRHH, and AYUDANORTE adds no one. The
        /// ampersand case passes only if the request escapes it, because the server rejects a bare
        /// '&amp;'.
        /// </summary>
        [Theory]
        [InlineData("CONTRATO", "7654321-6", "Contrato de trabajo", "12345678-5,7654321-6,Compartido")]
        [InlineData("AYUDANORTE", null, "Contrato de trabajo", "12345678-5,Compartido")]
        [InlineData("CONTRATO", null, "Contrato & anexo", "12345678-5,GerenteRRHH,Compartido")]
        public void SubirDocumentoDEC4EligeLosFirmantes(string tipodocto, string rutJefe, string descripcion, string firmantes)
        {
            AceptaWS acepta = new AceptaWS
            {
                docB64 = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4")),
                rutTrabajador = "12345678-5",
                tipodocto = tipodocto,
                descripcion = descripcion,
                rutJefe = rutJefe,
                dosfirmantespersonal = rutJefe != null
            };

            string respuesta = acepta.SubirDocumentoDEC4(ConfigurationManager.AppSettings["urlWSAmbiente"]);

            Assert.Equal(firmantes, string.Join(",", File.ReadAllLines(Archivo(respuesta, ".firmas"))));
            Assert.Equal(descripcion, File.ReadAllText(Archivo(respuesta, ".descrip")));
        }

        [Fact]
        public void FirmarDocumentoFirmaUnaSolaVez()
        {
            // No other document is created in this test, so FirmarDocumento is expected to act on
            // this code. It should give 0 the first time and 1 once a signature has been recorded.
            File.WriteAllLines(Path.Combine(carpeta, "T4800050F5Epdf.firmas"), new[] { "11111111-1", "22222222-2" });
            AceptaWS acepta = new AceptaWS();

            Assert.Equal(0, acepta.FirmarDocumento());
            Assert.Equal(1, acepta.FirmarDocumento());
        }

        [Fact]
        public void WSPersonaAlnorixDEC4DevuelveAmbosCorreos()
        {
            // Overwrites personas.txt in the shared folder with one line holding the RUT, the
            // personal email and the corporate email, split on semicolons.
            File.WriteAllLines(Path.Combine(carpeta, "personas.txt"), new[] { "12345678-5;ana@correo.cl;ana@empresa.cl" });

            Assert.Equal(new[] { "ana@correo.cl", "ana@empresa.cl" }, new AceptaWS().WSPersonaAlnorixDEC4("12345678-5"));
        }
    }
}
