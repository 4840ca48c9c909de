/*
 * Builds a throwaway studio for each test: a unique temporary database file is opened through
 * Uygulama.Ac with the SeansKapi sector, and first-time setup runs on it. The helpers then create
 * instructors, class types, packages, rooms with reformers, members, sales, sessions and
 * reservations. All of them save through the single Kaydet wrapper. Each fills sensible defaults
 * that a caller can override with an extra Kayit, and random suffixes keep names and phone numbers
 * distinct. Tests construct it with using, create records in dependency order, and Dispose closes
 * the app before deleting the file.
 */
using System.Globalization;
using CY.Arayuz;
using CY.Veri;
using Xunit;

namespace SeansKapi.Tests;

/// <summary>Testlerin stüdyosu: program gibi kurulur (Uygulama.Ac + ilk kurulum), yönetici oturumuyla.</summary>
public sealed class Studyo : IDisposable
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Every helper save passes this one option set through Kaydet, so tests never choose save
    /// options themselves.
    /// </summary>
    static readonly KaydetSecenek O = KaydetSecenek.SessizSecenek;
    /// <summary>
    /// The GUID gives each instance its own database file, so tests never see each other's data.
    /// </summary>
    readonly string dosya = Path.Combine(Path.GetTempPath(), "sk-" + Guid.NewGuid().ToString("N") + ".db");
    public Uygulama App { get; }

    public Studyo()
    {
        // The app must be open before setup, since IlkKurulum works on this instance.
        App = Uygulama.Ac(dosya, new SeansKapiSektoru());
        Kurulum.IlkKurulum(App, "Test Stüdyosu", "Yönetici", "yonetici@test.local", "Parola1", demo: false);
    }

    /// <summary>
    /// The app is disposed before the file is deleted, releasing the database file first.
    /// </summary>
    public void Dispose() { App.Dispose(); File.Delete(dosya); }

    /// <summary>
    /// Returns today's date shifted by the given number of days, e.g. Gun(1) for tomorrow and
    /// Gun(-2) for two days ago.
    /// </summary>
    public static string Gun(int gun) => TurkishFormat.TarihEkle(TurkishFormat.Bugun(), gun);

    /// <summary>
    /// dt carries detail rows saved with the record, as Sat does for its sale line; the returned
    /// value is the record id.
    /// </summary>
    public long Kaydet(string tablo, Kayit k, long? id = null, Kayit[]? dt = null) => App.Kaydet(tablo, k, id, dt, O);

    /// <summary>Verilen alanlar varsayılanların üstüne yazılır.</summary>
    static Kayit Ile(Kayit k, Kayit? ek) { if (ek != null) foreach (var kv in ek) k[kv.Key] = kv.Value; return k; }

    /// <summary>
    /// Through Ile, only the given fields replace defaults, e.g. Egitmen(new Kayit { ["aktif"] = 0
    /// }) keeps every other default and yields an inactive instructor.
    /// </summary>
    public long Egitmen(Kayit? ek = null) => Kaydet("egitmen", Ile(new Kayit
    { ["ad_soyad"] = "Eğitmen " + Guid.NewGuid().ToString("N")[..4], ["calisma_tipi"] = "serbest_meslek", ["stopaj_orani"] = 20, ["aktif"] = 1 }, ek));

    public long DersTipi(Kayit? ek = null) => Kaydet("ders_tipi", Ile(new Kayit
    {
        ["ad"] = "Reformer " + Guid.NewGuid().ToString("N")[..4], ["kategori"] = "grup_reformer", ["seviye"] = "baslangic", ["alet_turu"] = "reformer",
        ["sure_dk"] = 50, ["varsayilan_kapasite"] = 8, ["kredi_degeri"] = 1, ["min_katilimci"] = 1, ["egitmen_ucret_tipi"] = "sabit", ["sabit_ucret"] = 900, ["aktif"] = 1
    }, ek));

    public long Paket(Kayit? ek = null) => Kaydet("paket", Ile(new Kayit
    {
        ["ad"] = "8 Ders " + Guid.NewGuid().ToString("N")[..4], ["tur"] = "seans_paketi", ["seans_adedi"] = 8, ["gecerlilik_gun"] = 60, ["fiyat"] = 8000,
        ["kdv_orani"] = 20, ["aylik_ucretsiz_gec_iptal"] = 1, ["dondurma_hakki_gun"] = 14, ["dondurma_adedi"] = 1, ["aktif"] = 1
    }, ek));

    /// <summary>Salon ve içinde n çalışır reformer.</summary>
    public (long Salon, List<long> Aletler) Salon(int aletSayisi, int kapasite = 10)
    {
        // The room is saved first because each equipment row stores its id and embeds it in its
        // code.
        var salon = Kaydet("salon_alan", new Kayit { ["ad"] = "Salon " + Guid.NewGuid().ToString("N")[..4], ["kapasite_kisi"] = kapasite, ["yerlesim_sutun"] = 3 });
        // Produces codes R-<room id>-1 through R-<room id>-n with matching konum_sira; a count of
        // 0 gives an empty list.
        var aletler = Enumerable.Range(1, aletSayisi).Select(i => Kaydet("alet", new Kayit
        { ["kod"] = "R-" + salon + "-" + i, ["salon_alan_id"] = salon, ["tur"] = "reformer", ["konum_sira"] = i, ["durum"] = "aktif" })).ToList();
        return (salon, aletler);
    }

    /// <summary>
    /// The phone is 0555 plus seven zero-padded digits, e.g. 42 gives 05550000042.
    /// </summary>
    public long Uye(Kayit? ek = null) => Kaydet("uye", Ile(new Kayit
    {
        ["ad_soyad"] = "Üye " + Guid.NewGuid().ToString("N")[..4], ["telefon"] = "0555" + Random.Shared.Next(0, 9999999).ToString("0000000", Inv),
        ["durum"] = "aktif", ["seviye"] = "baslangic", ["hamile"] = 0, ["kvkk_acik_riza"] = 1
    }, ek));

    /// <summary>Onaylı peşin satış; satışın id'si.</summary>
    public long Sat(long uye, long paket, Kayit? ek = null)
    {
        // The sale line copies price and VAT rate from the stored package, so totals follow the
        // package as saved.
        var p = App.Bul("paket", paket)!;
        return Kaydet("satis", Ile(new Kayit
        {
            ["tarih"] = TurkishFormat.Bugun(), ["uye_id"] = uye, ["durum"] = "onaylandi", ["odeme_sekli"] = "pesin", ["tahsil_edildi"] = 1, ["odeme_araci"] = "nakit"
        }, ek), dt: [new Kayit { ["paket_id"] = paket, ["miktar"] = 1, ["birim_fiyat"] = p.Ondalik("fiyat"), ["indirim_yuzde"] = 0, ["kdv_orani"] = p.Ondalik("kdv_orani") }]);
    }

    /// <summary>Paketi satın almış aktif üye.</summary>
    public long PaketliUye(long paket, Kayit? ek = null) { var u = Uye(ek); Sat(u, paket); return u; }

    /// <summary>
    /// Takes the member's newest uyelik by descending id; First throws if the member has none, e.g.
    /// when no sale was made.
    /// </summary>
    public Kayit Uyelik(long uye) => App.Listele("uyelik", new Kosul { ["uye_id"] = uye }, "id DESC", 1).First();

    public long Seans(long dersTipi, long salon, long egitmen, string tarih, string saat = "07:00") => Kaydet("ders_seans", new Kayit
    { ["tarih"] = tarih, ["baslangic_saati"] = saat, ["ders_tipi_id"] = dersTipi, ["salon_alan_id"] = salon, ["egitmen_id"] = egitmen, ["durum"] = "planli" });

    public long Rez(long seans, long uye) => Kaydet("rezervasyon", new Kayit { ["ders_seans_id"] = seans, ["uye_id"] = uye, ["durum"] = "rezerve" });

    /// <summary>Rolü verilen yeni bir kullanıcıyla oturum açar.</summary>
    public long OturumAc(string rol)
    {
        var eposta = rol + Guid.NewGuid().ToString("N")[..6] + "@test.local";
        var id = App.KullaniciOlustur(rol + " kullanıcı", eposta, "Parola1", rol);
        // The test fails here if the new user cannot log in, so later calls run only after a
        // successful Giris.
        Assert.True(App.Giris(eposta, "Parola1"));
        return id;
    }
}
