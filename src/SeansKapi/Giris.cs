using System;
using CY.Arayuz;
using CY.Veri;

namespace SeansKapi;

/// <summary>
/// Seans-Kapı uygulaması giriş noktası.
/// </summary>
public static class Giris
{
    /// <summary>
    /// Main thread runs in a single-threaded COM apartment; Calistir's result becomes the process
    /// exit code.
    /// </summary>
    [STAThread] public static int Main(string[] args) => Baslat.Calistir(sektorAna: new SeansKapiSektoru(), arguman: args);
}
