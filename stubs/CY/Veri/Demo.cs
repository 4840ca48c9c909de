// CY platformunun yerine geçen parça (stand-in): demo verisi için rastgele değerler.
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace CY.Veri;

public static class Demo
{
    static readonly string[] Adlar =
    {
        "Ayşe", "Fatma", "Elif", "Zeynep", "Merve", "Büşra", "Selin", "Deniz", "Ece", "Gizem", "Derya", "Esra", "İrem", "Pınar",
        "Seda", "Tuğba", "Özge", "Gül", "Şule", "Nazlı", "Ceren", "Dilara", "Buse", "Ebru", "Sibel", "Burcu", "Çağla", "Aslı",
        "Mehmet", "Emre", "Can", "Burak", "Kerem", "Ozan", "Serkan", "Tolga", "Oğuz", "İlker",
    };
    static readonly string[] Soyadlar =
    {
        "Yılmaz", "Kaya", "Demir", "Şahin", "Çelik", "Yıldız", "Yıldırım", "Öztürk", "Aydın", "Özdemir", "Arslan", "Doğan", "Kılıç",
        "Aslan", "Çetin", "Kara", "Koç", "Kurt", "Özkan", "Şimşek", "Polat", "Erdoğan", "Güneş", "Aksoy", "Tekin", "Uçar", "Akın",
    };
    static readonly string[] GsmOnekleri = { "530", "532", "533", "535", "536", "538", "541", "542", "544", "545", "505", "506", "551", "552", "553", "555", "559" };

    /// <summary>Bugünden minGun … maxGun gün uzaktaki rastgele bir tarih ("yyyy-MM-dd").</summary>
    public static string Tarih(int minGun, int maxGun) => TurkishFormat.TarihEkle(TurkishFormat.Bugun(), (int)Sayi(minGun, maxGun));

    public static string AdSoyad() => Sec(Adlar) + " " + Sec(Soyadlar);

    /// <summary>Türk cep telefonu: "05xx" ve 7 rakam.</summary>
    public static string Telefon() => "0" + Sec(GsmOnekleri) + Rakamlar(7);

    /// <summary>Geçerli denetim rakamlı TR IBAN: TR + 2 denetim + 5 banka + 1 sıfır + 16 hesap rakamı.</summary>
    public static string Iban()
    {
        string bban = Rakamlar(5) + "0" + Rakamlar(16);
        int kalan = (bban + "292700").Aggregate(0, (k, c) => (k * 10 + (c - '0')) % 97); // T = 29, R = 27
        return "TR" + (98 - kalan).ToString("00", CultureInfo.InvariantCulture) + bban;
    }

    /// <summary>Adın ASCII'ye çevrilmiş hâli: "Ayşe Öztürk" → "ayse.ozturk@ornek.com".</summary>
    public static string Eposta(string adSoyad)
    {
        var sb = new StringBuilder();
        foreach (var c in adSoyad.Trim())
        {
            int i = "çğıöşüÇĞİÖŞÜ".IndexOf(c);
            char a = char.ToLowerInvariant(i >= 0 ? "cgiosuCGIOSU"[i] : c);
            if (a is >= 'a' and <= 'z' or >= '0' and <= '9') sb.Append(a);
            else if (char.IsWhiteSpace(a) && sb.Length > 0 && sb[^1] != '.') sb.Append('.');
        }
        return (sb.Length > 0 ? sb.ToString() : "uye") + "@ornek.com";
    }

    /// <summary>min … max (ikisi dahil).</summary>
    public static long Sayi(int min, int max) => Random.Shared.NextInt64(min, (long)max + 1);

    public static T Sec<T>(params T[] ogeler) => ogeler[Random.Shared.Next(ogeler.Length)];

    /// <summary>Yüzde yuzde olasılıkla true.</summary>
    public static bool Olasilik(int yuzde) => Random.Shared.Next(100) < yuzde;

    /// <summary>Listeyi yerinde karıştırır.</summary>
    public static void Karistir<T>(List<T> liste) => Random.Shared.Shuffle(CollectionsMarshal.AsSpan(liste));

    public static decimal Ondalik(decimal min, decimal max, int basamak) =>
        Math.Round(min + (max - min) * (decimal)Random.Shared.NextDouble(), basamak, MidpointRounding.AwayFromZero);

    static string Rakamlar(int adet) => string.Concat(Enumerable.Range(0, adet).Select(_ => (char)('0' + Random.Shared.Next(10))));
}
