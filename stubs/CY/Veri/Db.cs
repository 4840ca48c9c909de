// CY platformunun yerine geçen parça (stand-in): SQLite veritabanı erişimi.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>SQL çalıştırıcı; `?` yer tutucuları sırayla verilen değerlere bağlanır.</summary>
public sealed class Db : IDisposable
{
    readonly SqliteConnection baglanti;
    int derinlik;

    public Db(string dosya)
    {
        baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dosya, Pooling = false }.ToString());
        baglanti.Open();
        Calistir("PRAGMA foreign_keys = ON");
    }

    public void Dispose() => baglanti.Dispose();

    SqliteCommand Komut(string sql, object?[] args)
    {
        var k = baglanti.CreateCommand();
        var sb = new StringBuilder();
        int n = 0;
        bool tirnak = false;
        foreach (var c in sql)
        {
            if (c == '\'') tirnak = !tirnak;
            if (c == '?' && !tirnak) { sb.Append("@p").Append(n++); continue; }
            sb.Append(c);
        }
        k.CommandText = sb.ToString();
        for (int i = 0; i < n; i++)
            k.Parameters.AddWithValue("@p" + i, i < args.Length ? Deger(args[i]) : DBNull.Value);
        return k;
    }

    /// <summary>C# değerini SQLite'ın sakladığı biçime çevirir.</summary>
    internal static object Deger(object? v) => v switch
    {
        null => DBNull.Value,
        bool b => b ? 1L : 0L,
        decimal m => (double)m,
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        TimeSpan s => s.ToString(@"hh\:mm", CultureInfo.InvariantCulture),
        Enum e => e.ToString(),
        _ => v,
    };

    public int Calistir(string sql, params object?[] args)
    {
        using var k = Komut(sql, args);
        return k.ExecuteNonQuery();
    }

    public IEnumerable<Kayit> Satirlar(string sql, params object?[] args)
    {
        var liste = new List<Kayit>();
        using var k = Komut(sql, args);
        using var r = k.ExecuteReader();
        while (r.Read())
        {
            var s = new Kayit();
            for (int i = 0; i < r.FieldCount; i++) s[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            liste.Add(s);
        }
        return liste;
    }

    public Kayit? Satir(string sql, params object?[] args) => Satirlar(sql, args).FirstOrDefault();

    object? Deger1(string sql, object?[] args)
    {
        using var k = Komut(sql, args);
        var v = k.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    public long DegerTam(string sql, params object?[] args) => Convert.ToInt64(Deger1(sql, args) ?? 0L, CultureInfo.InvariantCulture);
    public decimal DegerOndalik(string sql, params object?[] args) => Deger1(sql, args) switch
    {
        null => 0m,
        string s => decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var m) ? m : 0m,
        var v => Convert.ToDecimal(v, CultureInfo.InvariantCulture),
    };
    public string? DegerMetin(string sql, params object?[] args) => Deger1(sql, args) switch
    {
        null => null,
        double d => ((decimal)d).ToString(CultureInfo.InvariantCulture),
        var v => Convert.ToString(v, CultureInfo.InvariantCulture),
    };

    /// <summary>Bir işi tek işlem (transaction) olarak yürütür; hata olursa hepsi geri alınır. İç içe çağrılabilir.</summary>
    public T Islem<T>(Func<T> is_)
    {
        var ad = "sp" + derinlik++;
        Calistir("SAVEPOINT " + ad);
        try
        {
            var sonuc = is_();
            Calistir("RELEASE " + ad);
            return sonuc;
        }
        catch
        {
            Calistir("ROLLBACK TO " + ad);
            Calistir("RELEASE " + ad);
            throw;
        }
        finally { derinlik--; }
    }

    public void Islem(Action is_) => Islem(() => { is_(); return 0; });
}
