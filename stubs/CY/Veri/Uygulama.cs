// CY platformunun yerine geçen parça (stand-in): çalışan uygulama — veritabanı, kancalar, kimlik, ayarlar.
using System.Collections;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using CY.Arayuz;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>Oturum açmış kullanıcı ve rol izinleri (şemadaki `cy_rol_izin` tablosundan).</summary>
public sealed class Kimlik
{
    readonly Db db;
    internal Kimlik(Db db) => this.db = db;
    public long? KullaniciId { get; internal set; }
    public string? Rol { get; internal set; }
    public bool Yonetici => Rol == "yonetici";

    public bool Izin(string tablo, string islem) => Yonetici || (Rol != null && db.DegerTam(
        "SELECT COUNT(*) FROM `cy_rol_izin` WHERE `rol` = ? AND `tablo` = ? AND " + (islem == "yaz" ? "`yaz`" : "`oku`") + " = 1", Rol, tablo) > 0);

    public bool RolIzinli(string[] roller) => Yonetici || (Rol != null && roller.Contains(Rol));
}

public sealed class Uygulama : IDisposable
{
    public Db Db { get; }
    public Kimlik Kimlik { get; }
    public Davranis Davranis { get; }
    /// <summary>Bildir ile gelen iletiler (tür, mesaj); ana pencere de dinler.</summary>
    public List<(string Tur, string Mesaj)> Bildirimler { get; } = new();
    public event Action<string, string>? BildirimGeldi;
    readonly Dictionary<string, List<(string Ad, string? Varsayilan)>> kolonlar = new();

    Uygulama(string dosya, Davranis davranis)
    {
        Db = new Db(dosya);
        Kimlik = new Kimlik(Db);
        Davranis = davranis;
    }

    public void Dispose() => Db.Dispose();

    /// <summary>Veritabanını açar, yeniyse programla gelen şemayı (sema.sql) kurar ve sektörün davranışlarını kaydeder.
    /// Hem ana program hem testler uygulamayı yalnızca bununla kurar.</summary>
    public static Uygulama Ac(string dosya, ArayuzSektoru sektor)
    {
        var d = new Davranis();
        sektor.Davranislar(d);
        var app = new Uygulama(dosya, d);
        if (app.Db.DegerTam("SELECT COUNT(*) FROM sqlite_master WHERE `type` = 'table' AND `name` = 'cy_ayar'") == 0)
            app.Db.Islem(() => app.Db.Calistir(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sema.sql"))));
        return app;
    }

    /// <summary>Henüz kullanıcı yoksa ilk açılıştır.</summary>
    public bool IlkAcilis => Db.DegerTam("SELECT COUNT(*) FROM `cy_kullanici`") == 0;

    // ---------------- şema ----------------
    internal List<(string Ad, string? Varsayilan)> Kolonlar(string tablo)
    {
        if (kolonlar.TryGetValue(tablo, out var l)) return l;
        l = Db.Satirlar("SELECT `name`, `dflt_value` FROM pragma_table_info(?)", tablo)
            .Select(r => (r.Metin("name"), r.MetinVeyaNull("dflt_value"))).ToList();
        if (l.Count == 0) throw new Hata("Tablo yok: " + tablo);
        return kolonlar[tablo] = l;
    }

    bool TabloVar(string tablo) => Db.DegerTam("SELECT COUNT(*) FROM sqlite_master WHERE `type` = 'table' AND `name` = ?", tablo) > 0;

    /// <summary>Şemadaki varsayılan ifadesini değere çevirir ('metin', sayı, NULL).</summary>
    static object? Sabit(string ifade)
    {
        ifade = ifade.Trim().Trim('(', ')');
        if (ifade.StartsWith('\'')) return ifade[1..^1].Replace("''", "'");
        if (long.TryParse(ifade, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
        if (double.TryParse(ifade, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
        return null;
    }

    // ---------------- okuma ----------------
    Kayit Sanallar(string tablo, Kayit k)
    {
        if (Davranis.Sanallar.TryGetValue(tablo, out var l))
            foreach (var (alan, hesap) in l) k[alan] = hesap(k, this);
        return k;
    }

    public Kayit? Bul(string tablo, long id)
    {
        Kolonlar(tablo);
        var k = Db.Satir("SELECT * FROM `" + tablo + "` WHERE `id` = ?", id);
        return k is null ? null : Sanallar(tablo, k);
    }

    static void Kosullar(Kosul? kosul, List<string> parcalar, List<object?> args)
    {
        if (kosul is null) return;
        foreach (var (anahtar, deger) in kosul)
        {
            var p = anahtar.Trim().Split(' ', 2);
            string kolon = "`" + p[0] + "`", op = p.Length > 1 ? p[1].Trim() : "=";
            bool degil = op is "!=" or "<>";
            if (deger is null) parcalar.Add(kolon + (degil ? " IS NOT NULL" : " IS NULL"));
            else if (deger is IEnumerable e && deger is not string)
            {
                var ogeler = e.Cast<object?>().ToList();
                if (ogeler.Count == 0) { parcalar.Add(degil ? "1 = 1" : "1 = 0"); continue; }
                parcalar.Add(kolon + (degil ? " NOT IN (" : " IN (") + string.Join(", ", ogeler.Select(_ => "?")) + ")");
                args.AddRange(ogeler);
            }
            else
            {
                parcalar.Add(degil ? "(" + kolon + " <> ? OR " + kolon + " IS NULL)" : kolon + " " + op + " ?");
                args.Add(deger);
            }
        }
    }

    string Nerede(string tablo, Kosul kosul, List<object?> args)
    {
        Kolonlar(tablo);
        var parcalar = new List<string>();
        Kosullar(kosul, parcalar, args);
        if (Davranis.ListeKosullari.TryGetValue(tablo, out var lk)) Kosullar(lk(this), parcalar, args);
        return parcalar.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parcalar);
    }

    /// <summary>Koşula uyan kayıtlar; oturumdaki rolün liste koşulu da uygulanır.</summary>
    public List<Kayit> Listele(string tablo, Kosul kosul, string? siralama = null, int limit = 0)
    {
        var args = new List<object?>();
        var sql = "SELECT * FROM `" + tablo + "`" + Nerede(tablo, kosul, args)
            + (string.IsNullOrWhiteSpace(siralama) ? " ORDER BY `id`" : " ORDER BY " + siralama)
            + (limit > 0 ? " LIMIT " + limit.ToString(CultureInfo.InvariantCulture) : "");
        return Db.Satirlar(sql, args.ToArray()).Select(k => Sanallar(tablo, k)).ToList();
    }

    public int Say(string tablo, Kosul kosul)
    {
        var args = new List<object?>();
        return (int)Db.DegerTam("SELECT COUNT(*) FROM `" + tablo + "`" + Nerede(tablo, kosul, args), args.ToArray());
    }

    // ---------------- yazma ----------------
    internal string? DetayTablosu(string tablo) => TabloVar(tablo + "_kalem") ? tablo + "_kalem" : null;

    internal Kayit[] Kalemler(string tablo, long id) => DetayTablosu(tablo) is { } dt
        ? Db.Satirlar("SELECT * FROM `" + dt + "` WHERE `" + tablo + "_id` = ? ORDER BY `id`", id).ToArray()
        : Array.Empty<Kayit>();

    /// <summary>Ekler ya da verilen alanları saklı kaydın üzerine yazarak günceller. Sıra: KaydetOnce kancaları
    /// (birleşik kayıt, eski kayıt, kalemler), yazma, kalemler, KaydetSonra. Hepsi tek işlemdir.</summary>
    public long Kaydet(string tablo, Kayit kayit, long? id = null, Kayit[]? dt = null, KaydetSecenek? secenek = null)
    {
        var kolon = Kolonlar(tablo);
        if (id is null or 0 && kayit.Tam("id") > 0) id = kayit.Tam("id");
        var eski = id > 0 ? Bul(tablo, id.Value) ?? throw new Hata("Kayıt bulunamadı: " + tablo + " #" + id) : null;
        var k = eski?.Kopya() ?? new Kayit();
        foreach (var (alan, deger) in kayit) k[alan] = deger;
        if (eski is null)
        {
            if (Davranis.Varsayilanlar.TryGetValue(tablo, out var vs))
                foreach (var (alan, hesap) in vs) if (k[alan] is null) k[alan] = hesap(this);
            foreach (var (ad, vars) in kolon)
                if (vars != null && k[ad] is null) k[ad] = Sabit(vars);
            if (kolon.Any(c => c.Ad == "olusturma") && k["olusturma"] is null)
                k["olusturma"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (kolon.Any(c => c.Ad == "olusturan_id") && k["olusturan_id"] is null) k["olusturan_id"] = Kimlik.KullaniciId;
        }
        var kalemler = dt ?? (eski is null ? Array.Empty<Kayit>() : Kalemler(tablo, eski.Id));
        return Db.Islem(() =>
        {
            if (Davranis.Oncesi.TryGetValue(tablo, out var once)) foreach (var h in once) h(k, eski, this, kalemler);
            var yazilacak = kolon.Select(c => c.Ad).Where(c => c != "id" && k.ContainsKey(c)).ToList();
            try
            {
                if (eski is null)
                {
                    Db.Calistir("INSERT INTO `" + tablo + "` (" + string.Join(", ", yazilacak.Select(c => "`" + c + "`")) + ") VALUES ("
                        + string.Join(", ", yazilacak.Select(_ => "?")) + ")", yazilacak.Select(c => k[c]).ToArray());
                    k["id"] = Db.DegerTam("SELECT last_insert_rowid()");
                }
                else if (yazilacak.Count > 0)
                    Db.Calistir("UPDATE `" + tablo + "` SET " + string.Join(", ", yazilacak.Select(c => "`" + c + "` = ?")) + " WHERE `id` = ?",
                        yazilacak.Select(c => k[c]).Append(eski.Id).ToArray());
                if (dt != null && DetayTablosu(tablo) is { } detay)
                {
                    Db.Calistir("DELETE FROM `" + detay + "` WHERE `" + tablo + "_id` = ?", k.Id);
                    foreach (var satir in dt)
                    {
                        var s = satir.Kopya();
                        s.Remove("id");
                        s[tablo + "_id"] = k.Id;
                        var dk = Kolonlar(detay).Select(c => c.Ad).Where(s.ContainsKey).ToList();
                        Db.Calistir("INSERT INTO `" + detay + "` (" + string.Join(", ", dk.Select(c => "`" + c + "`")) + ") VALUES ("
                            + string.Join(", ", dk.Select(_ => "?")) + ")", dk.Select(c => s[c]).ToArray());
                    }
                }
            }
            catch (SqliteException e) when (e.SqliteErrorCode == 19)
            {
                throw new DogrulamaHatasi(tablo + ": " + e.Message);
            }
            if (Davranis.Sonrasi.TryGetValue(tablo, out var sonra)) foreach (var h in sonra) h(k, eski, this, kalemler);
            if (secenek?.Sessiz != true) KayitEkle(eski is null ? "ekle" : "guncelle", tablo, k.Id, "");
            return k.Id;
        });
    }

    public void Sil(string tablo, long id)
    {
        var k = Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı: " + tablo + " #" + id);
        Db.Islem(() =>
        {
            if (Davranis.SilOncesi.TryGetValue(tablo, out var once)) foreach (var h in once) h(k, this);
            if (DetayTablosu(tablo) is { } detay) Db.Calistir("DELETE FROM `" + detay + "` WHERE `" + tablo + "_id` = ?", id);
            try { Db.Calistir("DELETE FROM `" + tablo + "` WHERE `id` = ?", id); }
            catch (SqliteException e) when (e.SqliteErrorCode == 19) { throw new DogrulamaHatasi(tablo + ": " + e.Message); }
            if (Davranis.SilSonrasi.TryGetValue(tablo, out var sonra)) foreach (var h in sonra) h(k, this);
            KayitEkle("sil", tablo, id, "");
        });
    }

    // ---------------- ayarlar, kullanıcılar, günlük ----------------
    public string? Ayar(string anahtar) => Db.DegerMetin("SELECT `deger` FROM `cy_ayar` WHERE `anahtar` = ?", anahtar);
    public void AyarYaz(string anahtar, string deger) =>
        Db.Calistir("INSERT INTO `cy_ayar` (`anahtar`, `deger`) VALUES (?, ?) ON CONFLICT(`anahtar`) DO UPDATE SET `deger` = excluded.`deger`", anahtar, deger);

    static string Ozet(string parola, byte[] tuz) =>
        Convert.ToHexString(tuz) + ":" + Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(parola, tuz, 100_000, HashAlgorithmName.SHA256, 32));

    public long KullaniciOlustur(string adSoyad, string eposta, string parola, string rol)
    {
        try
        {
            Db.Calistir("INSERT INTO `cy_kullanici` (`ad_soyad`, `eposta`, `parola_ozeti`, `rol`) VALUES (?, ?, ?, ?)",
                adSoyad, eposta.Trim().ToLowerInvariant(), Ozet(parola, RandomNumberGenerator.GetBytes(16)), rol);
        }
        catch (SqliteException e) when (e.SqliteErrorCode == 19) { throw new DogrulamaHatasi("Bu e-posta ile bir kullanıcı zaten var: " + eposta); }
        return Db.DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>E-posta ve parolayı kullanıcılar tablosuyla karşılaştırır; doğruysa oturumu açar.</summary>
    public bool Giris(string eposta, string parola)
    {
        var u = Db.Satir("SELECT * FROM `cy_kullanici` WHERE `eposta` = ? AND `aktif` = 1", eposta.Trim().ToLowerInvariant());
        if (u is null) return false;
        var p = u.Metin("parola_ozeti").Split(':');
        if (p.Length != 2 || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Ozet(parola, Convert.FromHexString(p[0]))), Encoding.ASCII.GetBytes(u.Metin("parola_ozeti"))))
            return false;
        Kimlik.KullaniciId = u.Id;
        Kimlik.Rol = u.Metin("rol");
        return true;
    }

    public string KullaniciAdi(long? kullaniciId) => kullaniciId is null ? "" :
        Db.DegerMetin("SELECT `ad_soyad` FROM `cy_kullanici` WHERE `id` = ?", kullaniciId) ?? "";

    public void KayitEkle(string islem, string tablo, long kayitId, string aciklama) =>
        Db.Calistir("INSERT INTO `cy_islem_kaydi` (`zaman`, `kullanici_id`, `islem`, `tablo`, `kayit_id`, `aciklama`) VALUES (?, ?, ?, ?, ?, ?)",
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Kimlik.KullaniciId, islem, tablo, kayitId, aciklama);

    // ---------------- gösterim ----------------
    /// <summary>Kaydın görünen adı: şemadaki `cy_tablo.gorunum` alanı, yoksa ad_soyad / ad / kod, yoksa "#id".</summary>
    public string GorunumAdi(string tablo, long id)
    {
        var k = Bul(tablo, id);
        if (k is null) return "";
        var alan = Db.DegerMetin("SELECT `gorunum` FROM `cy_tablo` WHERE `tablo` = ?", tablo);
        foreach (var a in new[] { alan, "ad_soyad", "ad", "kod" })
            if (a != null && !string.IsNullOrWhiteSpace(k.Metin(a))) return k.Metin(a);
        return "#" + id.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Seçim değerinin etiketi (şemadaki `cy_secim`); yoksa değerin kendisi.</summary>
    public string Goster(string tablo, string alan, object? deger)
    {
        var d = Convert.ToString(deger is decimal or double ? Db.Deger(deger) : deger, CultureInfo.InvariantCulture) ?? "";
        return Db.DegerMetin("SELECT `etiket` FROM `cy_secim` WHERE `tablo` = ? AND `alan` = ? AND `deger` = ?", tablo, alan, d) ?? d;
    }

    public void Bildir(string tur, string mesaj)
    {
        Bildirimler.Add((tur, mesaj));
        BildirimGeldi?.Invoke(tur, mesaj);
    }

    /// <summary>Yerleşik testlerin doğrulaması: koşul tutmazsa mesajıyla durdurur.</summary>
    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new Exception(mesaj);
    }
}
