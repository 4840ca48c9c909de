/*
 * Computes instructor pay per session and groups it into draft pay statements. SeansUcreti prices
 * one session from its attendee count and the class type's rule, optionally overridden by the
 * instructor card. HakedisOlustur gathers held, unassigned sessions in a period, prices each, and
 * creates one draft per instructor. It then stamps each session with that draft's id and amount.
 * HakedisOnce derives gross, withholding, VAT and net. HakedisSilOnce releases a draft's sessions
 * so a later run can collect them again.
 */
using CY.Veri;
using static CY.Veri.TurkishFormat;

namespace SeansKapi;

// Eğitmen ders ücreti ve hakediş kuralları.
public static partial class SessionRules
{
    /// <summary>Bir seansın eğitmen ücreti: tutar, katılımcı sayısı ve uygulanan kural.</summary>
    public sealed record SeansUcretSonucu(decimal Tutar, long Katilimci, string Kural);

    /// <summary>Yoklamadaki katılımcıya ders tipinin ücret kuralı; "eğitmene özel ücret" işaretli eğitmende
    /// sabit ve kişi başı tutar eğitmen kartından (boşsa ders tipinden).</summary>
    public static SeansUcretSonucu SeansUcreti(Uygulama app, Kayit seans, Kayit? dersTipi = null, Kayit? egitmen = null)
    {
        var t = dersTipi ?? app.Bul("ders_tipi", seans.Tam("ders_tipi_id")) ?? new Kayit();
        var e = egitmen ?? app.Bul("egitmen", seans.Tam("egitmen_id")) ?? new Kayit();
        bool ozel = e.Bool("ucret_ozel_kural");
        // An instructor override such as sabit_ucret_ozel is used only when the flag is on and
        // that field is filled; otherwise the class type's value applies.
        decimal Al(string alan) => ozel && !e.Bos(alan + "_ozel") ? e.Ondalik(alan + "_ozel") : t.Ondalik(alan);
        // ust counts attendees above the threshold and never goes negative: 6 attendees with
        // kisi_esigi 4 gives 2, and 3 attendees gives 0.
        long n = seans.Tam("katilan_sayisi"), esik = t.Tam("kisi_esigi"), ust = Math.Max(0, n - esik);
        decimal sabit = Al("sabit_ucret"), kisi = Al("kisi_ucreti"), asgari = t.Ondalik("asgari_ders_ucreti");
        // Per head with 3 attendees at 100 and a minimum of 400 pays 400. Fixed plus
        // above-threshold with 500 fixed, threshold 4 and 6 attendees at 50 pays 500 + 2 × 50 =
        // 600. Any other rule pays 0.
        var (tutar, kural) = t.Metin("egitmen_ucret_tipi") switch
        {
            "sabit" => (sabit, "Sabit " + ParaBicim(sabit)),
            "kisi_basi" => (Math.Max(n * kisi, asgari), $"Kişi başı {n} × {ParaBicim(kisi)}, en az {ParaBicim(asgari)}"),
            "sabit_arti_esik_ustu" => (sabit + ust * kisi, $"Sabit {ParaBicim(sabit)} + {esik} kişi üstü {ust} × {ParaBicim(kisi)}"),
            _ => (0m, "Ücret kuralı yok"),
        };
        return new(tutar, n, kural + (ozel ? " (eğitmene özel)" : ""));
    }

    /// <summary>Dönemde yoklaması alınmış, hakedişe girmemiş seanslardan eğitmen başına bir taslak hakediş;
    /// seanslar hakedişe bağlanır. Oluşan hakediş sayısı döner.</summary>
    public static int HakedisOlustur(Uygulama app, string bas, string bit, long? egitmenId = null)
    {
        // The null hakedis_id condition selects only sessions not yet in a statement, so rerunning
        // a period does not bill them twice.
        var k = new Kosul { ["durum"] = "yapildi", ["hakedis_id"] = null, ["tarih >="] = bas, ["tarih <="] = bit };
        // A null or non-positive egitmenId covers every instructor.
        if (egitmenId > 0) k["egitmen_id"] = egitmenId;
        var gruplar = app.Listele("ders_seans", k, "egitmen_id ASC, tarih ASC").GroupBy(s => s.Tam("egitmen_id")).ToList();
        foreach (var g in gruplar)
        {
            var eg = app.Bul("egitmen", g.Key);
            // The group's instructor record is loaded once and passed in, so SeansUcreti looks up
            // only the class type for each session.
            var ucret = g.Select(s => (s.Id, SeansUcreti(app, s, null, eg).Tutar)).ToList();
            long h = app.Kaydet("egitmen_hakedis", new Kayit
            {
                ["egitmen_id"] = g.Key, ["donem_bas"] = bas, ["donem_bit"] = bit, ["durum"] = "taslak",
                ["seans_sayisi"] = ucret.Count, ["ders_toplami"] = ucret.Sum(x => x.Tutar),
            });
            // Sessions are linked after the statement is saved because they need its new id h. The
            // stored per-session amount matches what went into ders_toplami.
            foreach (var (id, tutar) in ucret)
                app.Db.Calistir("UPDATE `ders_seans` SET `hakedis_id` = ?, `hakedis_tutar` = ? WHERE `id` = ?", h, tutar, id);
        }
        // The group count equals the number of statements created.
        return gruplar.Count;
    }

    /// <summary>Brüt = ders + ek ödeme − kesinti; serbest meslekte stopaj (kart oranı, boşsa %20) ve KDV mükellefine %20 KDV; net.</summary>
    public static void HakedisOnce(Kayit h, Kayit? eski, Uygulama app)
    {
        var e = app.Bul("egitmen", h.Tam("egitmen_id")) ?? new Kayit();
        bool serbest = e.Metin("calisma_tipi") == "serbest_meslek";
        decimal brut = h.Ondalik("ders_toplami") + h.Ondalik("ek_odeme") - h.Ondalik("kesinti");
        // Only serbest_meslek workers get withholding and VAT. A null stopaj_orani falls back to
        // 20; a stored rate is used as it is.
        decimal oran = !serbest ? 0 : e["stopaj_orani"] is null ? 20 : e.Ondalik("stopaj_orani"), kdv = serbest && e.Bool("kdv_mukellefi") ? 20 : 0;
        decimal stopaj = Yuvarla(brut * oran / 100), kdvTutar = Yuvarla(brut * kdv / 100);
        h["brut_tutar"] = brut; h["stopaj_orani"] = oran; h["stopaj_tutari"] = stopaj;
        // Net adds VAT after taking off withholding. Gross 10000 with 20% withholding and 20% VAT
        // gives 2000 and 2000, so net is 10000.
        h["kdv_orani"] = kdv; h["kdv_tutari"] = kdvTutar; h["net_odenecek"] = brut - stopaj + kdvTutar;
        NoVer(app, h, "egitmen_hakedis", "hakedis_no", "HK");
    }

    /// <summary>Yalnızca taslak silinir; seansları serbest kalır.</summary>
    public static void HakedisSilOnce(Kayit h, Uygulama app)
    {
        if (h.Metin("durum") != "taslak") throw new Hata("Onaylanmış ya da ödenmiş hakediş silinemez.");
        // Clearing the links before the delete lets HakedisOlustur pick these sessions up again,
        // since it selects only rows with no hakedis_id.
        app.Db.Calistir("UPDATE `ders_seans` SET `hakedis_id` = NULL, `hakedis_tutar` = NULL WHERE `hakedis_id` = ?", h.Id);
    }
}
