/*
 * Command-line entry point that turns the first argument into one call on a single AceptaWS
 * object. It fills that object's public fields from the remaining arguments, then calls the
 * matching method and prints whatever firmar and persona return. A command whose argument count
 * does not match exactly falls through to the usage text, and nothing is called.
 */
using System;
using System.Configuration;
using System.IO;

namespace LeerDirectorio
{
    class Program
    {
        static void Main(string[] args)
        {
            AceptaWS acepta = new AceptaWS();
            // With no arguments the command is empty, so it matches no branch and only the usage
            // line is printed.
            string comando = args.Length > 0 ? args[0] : "";
            if (comando == "subir" && args.Length == 4)
            {
                // The whole file is read into memory and encoded as base64, so a bad path throws
                // here before any field is set.
                acepta.docB64 = Convert.ToBase64String(File.ReadAllBytes(args[1]));
                acepta.rutTrabajador = args[2];
                acepta.tipodocto = args[3];
                acepta.SubirDocumento();
            }
            else if (comando == "subirdec4" && (args.Length == 5 || args.Length == 6))
            {
                acepta.docB64 = Convert.ToBase64String(File.ReadAllBytes(args[1]));
                acepta.rutTrabajador = args[2];
                acepta.tipodocto = args[3];
                acepta.descripcion = args[4];
                // A sixth argument adds the boss's RUT and turns on the two-signer flag. With five
                // arguments both are left unset.
                if (args.Length == 6)
                {
                    acepta.rutJefe = args[5];
                    acepta.dosfirmantespersonal = true;
                }
                acepta.SubirDocumentoDEC4(ConfigurationManager.AppSettings["urlWSAmbiente"]);
            }
            else if (comando == "firmar" && args.Length == 1)
            {
                Console.WriteLine(acepta.FirmarDocumento());
            }
            else if (comando == "persona" && args.Length == 2)
            {
                foreach (string email in acepta.WSPersonaAlnorixDEC4(args[1]))
                {
                    Console.WriteLine(email);
                }
            }
            else
            {
                Console.WriteLine("Uso: LeerDirectorio subir <archivo.pdf> <rutTrabajador> <tipodocto> | subirdec4 <archivo.pdf> <rutTrabajador> <tipodocto> <descripcion> [rutJefe] | firmar | persona <rut>");
            }
        }
    }
}
