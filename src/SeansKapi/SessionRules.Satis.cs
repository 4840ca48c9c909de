/*
 * Turns approved sales into memberships and payment plans, and derives membership and payment
 * fields from their bookings and freezes. SatisOnce totals lines and VAT and allows a trial lesson
 * only once per member or phone. SatisSonra creates one membership per line and a down payment
 * plus installment schedule on approval. Cancelling an approved sale cancels its memberships and
 * unpaid rows. UyelikOnce recomputes credits, end date and status, UyelikYenile triggers it with
 * an empty save, and TahsilatOnce derives each payment row's status.
 */
using CY.Veri;

namespace SeansKapi;

// Satış, üyelik, taksit planı ve tahsilat kuralları.
public static partial class SessionRules
{
    /// <summary>Boşsa önek + kaydın (yeni kayıtta sıradaki) id'si ile numara verir: S00012.</summary>
    static void NoVer(Uygulama app, Kayit k, string tablo, string alan, string onek)
    {
        // An existing id is used when present. A new row takes the table's next sqlite_sequence
        // value, or 1 if there is none. Id 12 with prefix S gives S00012.
        if (k.Bos(alan)) k[alan] = onek + (k.Id > 0 ? k.Id : app.Db.DegerTam("SELECT COALESCE(MAX(`seq`), 0) + 1 FROM `sqlite_sequence` WHERE `name` = ?", tablo)).ToString("00000", Inv);
    }

    /// <summary>Satırların KDV dahil tutarları; satış indirimi satırlara tutarlarıyla orantılı dağıtılır.</summary>
    static decimal[] SatirTutarlari(Kayit s, Kayit[] kalemler)
    {
        // Each line is quantity × unit price less its discount percentage.
        var t = kalemler.Select(k => Miktar(k) * k.Ondalik("birim_fiyat") * (1 - k.Ondalik("indirim_yuzde") / 100)).ToArray();
        var top = t.Sum();
        // The sale discount is spread by share: lines of 100 and 300 with a 40 discount become 90
        // and 270. A zero total gives zeros.
        return t.Select(x => top == 0 ? 0 : x * (top - s.Ondalik("indirim_tutari")) / top).ToArray();
    }

    static decimal Miktar(Kayit k) => k["miktar"] is null ? 1 : k.Ondalik("miktar");
    /// <summary>
    /// True only on the save that moves the sale into onaylandi.
    /// </summary>
    static bool Onaylaniyor(Kayit s, Kayit? eski) => s.Metin("durum") == "onaylandi" && eski?.Metin("durum") != "onaylandi";
    static string PaketTuru(Uygulama app, long paketId) => app.Db.DegerMetin("SELECT `tur` FROM `paket` WHERE `id` = ?", paketId) ?? "";
    /// <summary>
    /// Keeps the ASCII digits and only the last ten, so a leading country code or 0 does not
    /// prevent a match.
    /// </summary>
    static string TelNo(string? t) { var d = new string((t ?? "").Where(char.IsAsciiDigit).ToArray()); return d.Length > 10 ? d[^10..] : d; }

    public static void SatisOnce(Kayit s, Kayit? eski, Uygulama app, Kayit[] kalemler)
    {
        var t = SatirTutarlari(s, kalemler);
        s["genel_toplam"] = Yuvarla(t.Sum());
        // Amounts include VAT, so the VAT part is x × r / (100 + r): 120 at 20% holds 20.
        s["kdv_toplam"] = Yuvarla(t.Select((x, i) => x * kalemler[i].Ondalik("kdv_orani") / (100 + kalemler[i].Ondalik("kdv_orani"))).Sum());
        NoVer(app, s, "satis", "satis_no", "S");
        // Deneme dersi aynı telefona (ya da üyeye) yalnızca bir kez satılır
        if (!Onaylaniyor(s, eski) || !kalemler.Any(k => PaketTuru(app, k.Tam("paket_id")) == "deneme_dersi")) return;
        // An empty phone can match only on the member id.
        var tel = TelNo(app.Db.DegerMetin("SELECT `telefon` FROM `uye` WHERE `id` = ?", s.Tam("uye_id")));
        // Scans every approved trial sale. A match on the same member or on the normalized phone
        // blocks the approval.
        if (app.Db.Satirlar("SELECT u.`id`, u.`telefon` FROM `satis` s JOIN `satis_kalem` k ON k.`satis_id` = s.`id` JOIN `paket` p ON p.`id` = k.`paket_id` "
                + "JOIN `uye` u ON u.`id` = s.`uye_id` WHERE s.`durum` = 'onaylandi' AND p.`tur` = 'deneme_dersi'")
            .Any(r => r.Id == s.Tam("uye_id") || tel.Length > 0 && TelNo(r.Metin("telefon")) == tel))
            throw new Hata("Bu telefona daha önce deneme dersi satılmış; deneme dersi bir kez satılabilir.");
    }

    public static void SatisSonra(Kayit s, Kayit? eski, Uygulama app)
    {
        var o = KaydetSecenek.SessizSecenek;
        // Only the move from approved to cancelled cascades. Plan rows with any payment are left
        // as they are.
        if (s.Metin("durum") == "iptal" && eski?.Metin("durum") == "onaylandi")
        {
            // İptal: üyelikler iptal, hiç ödenmemiş plan satırları iptal
            foreach (var u in app.Db.Satirlar("SELECT `id` FROM `uyelik` WHERE `satis_id` = ?", s.Id)) app.Kaydet("uyelik", new Kayit { ["durum"] = "iptal" }, u.Id, null, o);
            app.Db.Calistir("UPDATE `tahsilat` SET `durum` = 'iptal' WHERE `satis_id` = ? AND COALESCE(`odenen_tutar`, 0) = 0", s.Id);
        }
        // Memberships and plan rows are created once, on the move into approved.
        if (!Onaylaniyor(s, eski)) return;
        var kalemler = app.Db.Satirlar("SELECT * FROM `satis_kalem` WHERE `satis_id` = ? ORDER BY `id`", s.Id).ToArray();
        var t = SatirTutarlari(s, kalemler);
        string tarih = Gun(s["tarih"]);
        // toplam_seans is the package's seans_adedi times quantity; net_tutar strips VAT from the
        // line's share.
        for (int i = 0; i < kalemler.Length; i++)
            app.Kaydet("uyelik", new Kayit
            {
                ["uye_id"] = s["uye_id"], ["paket_id"] = kalemler[i]["paket_id"], ["satis_id"] = s.Id, ["baslangic_tarihi"] = tarih,
                ["toplam_seans"] = (long)(app.Db.DegerTam("SELECT `seans_adedi` FROM `paket` WHERE `id` = ?", kalemler[i].Tam("paket_id")) * Miktar(kalemler[i])),
                ["brut_tutar"] = Yuvarla(t[i]), ["net_tutar"] = Yuvarla(t[i] * 100 / (100 + kalemler[i].Ondalik("kdv_orani"))),
            }, null, null, o);

        // Ödeme planı: peşinat (taksit_no 0) + kuruşa kesilmiş taksitler (artan son taksitte); peşinde tek satır
        decimal g = s.Ondalik("genel_toplam"), p = s.Ondalik("pesinat");
        bool taksitli = s.Metin("odeme_sekli") == "taksit";
        var plan = new List<(int No, string Vade, decimal Tutar)>();
        if (taksitli)
        {
            int n = (int)Math.Max(1, s.Tam("taksit_sayisi"));
            // Installments are cut down to the kuruş and the remainder goes to the last one: 1000
            // over 3 gives 333.33, 333.33, 333.34. With a 100 down payment it gives 300 each.
            decimal pay = Math.Floor((g - p) / n * 100) / 100;
            // The first installment is due one month after the sale unless a date is given; later
            // ones follow monthly.
            string ilk = s.Bos("ilk_taksit_tarihi") ? TurkishFormat.TarihEkle(tarih, 1, "month") : Gun(s["ilk_taksit_tarihi"]);
            // The down payment is row 0, dated on the sale day, and is added only when positive.
            if (p > 0) plan.Add((0, tarih, p));
            for (int i = 1; i <= n; i++) plan.Add((i, TurkishFormat.TarihEkle(ilk, i - 1, "month"), i == n ? g - p - pay * (n - 1) : pay));
        }
        else plan.Add((1, tarih, g));
        foreach (var (no, vade, tutar) in plan)
        {
            // tahsil_edildi marks only the down payment or the single cash row as paid;
            // installments stay open.
            bool odendi = s.Bool("tahsil_edildi") && (no == 0 || !taksitli);
            app.Kaydet("tahsilat", new Kayit
            {
                ["satis_id"] = s.Id, ["uye_id"] = s["uye_id"], ["taksit_no"] = no, ["vade_tarihi"] = vade, ["tutar"] = tutar,
                ["odenen_tutar"] = odendi ? tutar : 0m, ["odeme_tarihi"] = odendi ? tarih : null, ["odeme_sekli"] = odendi ? s["odeme_araci"] : null,
                ["aciklama"] = s.Metin("satis_no") + " " + (no == 0 ? "Peşinat" : taksitli ? no + ". taksit" : "Peşin"),
            }, null, null, o);
        }
    }

    /// <summary>Paket alanlarını kopyalar; sayaçları, bitiş tarihini ve durumu rezervasyon ve dondurmalardan hesaplar.</summary>
    public static void UyelikOnce(Kayit u, Kayit? eski, Uygulama app)
    {
        // Package values are copied only on creation and only into empty fields; toplam_seans
        // comes from seans_adedi.
        if (eski is null && app.Bul("paket", u.Tam("paket_id")) is { } pk)
            foreach (var a in "toplam_seans gecerlilik_gun haftalik_limit aylik_ucretsiz_gec_iptal dondurma_hakki_gun dondurma_adedi".Split(' '))
                if (u.Bos(a)) u[a] = pk[a == "toplam_seans" ? "seans_adedi" : a];
        NoVer(app, u, "uyelik", "uyelik_no", "UY");
        string bugun = TurkishFormat.Bugun();
        if (u.Bos("baslangic_tarihi")) u["baslangic_tarihi"] = bugun;
        // Sums credit per kredi_durumu across the membership's bookings. Only bloke, kullanildi
        // and yandi are used below.
        var k = app.Db.Satirlar("SELECT `kredi_durumu` AS `d`, SUM(`kredi`) AS `t` FROM `rezervasyon` WHERE `uyelik_id` = ? GROUP BY `kredi_durumu`", u.Id)
            .ToDictionary(r => r.Metin("d"), r => r.Ondalik("t"));
        decimal top = u.Ondalik("toplam_seans"), rez = k.GetValueOrDefault("bloke"), kul = k.GetValueOrDefault("kullanildi"), yan = k.GetValueOrDefault("yandi");
        u["rezerve_seans"] = rez; u["kullanilan_seans"] = kul; u["yanan_seans"] = yan;
        // Remaining = total + extra − used − burned − blocked: 10 + 2 − 5 − 1 − 1 = 5. Packages
        // with toplam_seans 0 store 0, and UyelikSec skips their credit check.
        u["kalan_seans"] = top > 0 ? top + u.Ondalik("ek_seans") - kul - yan - rez : 0m;
        if (top > 0 && u["net_tutar"] is not null) u["seans_birim_degeri"] = Yuvarla(u.Ondalik("net_tutar") / top);
        u["dondurulan_gun"] = app.Db.DegerTam("SELECT COALESCE(SUM(`gun_sayisi`), 0) FROM `dondurma` WHERE `uyelik_id` = ? AND `durum` = 'onaylandi'", u.Id);
        // The end date adds validity minus one, plus frozen and extension days. A 30-day package
        // with 7 frozen days ends 36 days after its start.
        string bas = Gun(u["baslangic_tarihi"]),
            bit = TurkishFormat.TarihEkle(bas, (int)(u.Tam("gecerlilik_gun") - 1 + u.Tam("dondurulan_gun") + u.Tam("uzatma_gun")));
        u["bitis_tarihi"] = bit;
        // A cancelled membership keeps its status. Otherwise the order is future start, then past
        // end, then an approved freeze covering today, then aktif.
        if (u.Metin("durum") != "iptal")
            u["durum"] = string.CompareOrdinal(bas, bugun) > 0 ? "beklemede" : string.CompareOrdinal(bit, bugun) < 0 ? "bitti"
                : app.Db.DegerTam("SELECT COUNT(*) FROM `dondurma` WHERE `uyelik_id` = ? AND `durum` = 'onaylandi' AND `baslangic_tarihi` <= ? AND `bitis_tarihi` >= ?", u.Id, bugun, bugun) > 0
                    ? "donduruldu" : "aktif";
    }

    /// <summary>
    /// A first package that is not a trial lesson promotes an aday member to aktif. Cancelling a
    /// membership cancels its reserved and waitlisted bookings.
    /// </summary>
    public static void UyelikSonra(Kayit u, Kayit? eski, Uygulama app)
    {
        // Deneme dersi dışındaki ilk paket adayı aktif üye yapar
        if (eski is null && u.Metin("durum") != "iptal" && PaketTuru(app, u.Tam("paket_id")) != "deneme_dersi")
            app.Db.Calistir("UPDATE `uye` SET `durum` = 'aktif' WHERE `id` = ? AND `durum` = 'aday'", u.Tam("uye_id"));
        // İptal edilen üyeliğin açık rezervasyonları iptal edilir
        if (u.Metin("durum") == "iptal" && eski is not null && eski.Metin("durum") != "iptal")
            foreach (var r in app.Db.Satirlar("SELECT `id` FROM `rezervasyon` WHERE `uyelik_id` = ? AND `durum` IN ('rezerve','bekleme')", u.Id))
                app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, r.Id, null, KaydetSecenek.SessizSecenek);
    }

    /// <summary>Üyeliği yeniden hesaplar (sayaçlar, dondurma, bitiş, durum): boş bir güncelleme UyelikOnce'yi çalıştırır.</summary>
    public static void UyelikYenile(Uygulama app, long uyelikId)
    {
        // Non-positive or missing ids are ignored.
        if (uyelikId > 0 && app.Bul("uyelik", uyelikId) is not null) app.Kaydet("uyelik", new Kayit(), uyelikId, null, KaydetSecenek.SessizSecenek);
    }

    public static void TahsilatOnce(Kayit t, Kayit? eski, Uygulama app)
    {
        // Fills the member from the sale when only the sale is given.
        if (t.Bos("uye_id") && !t.Bos("satis_id")) t["uye_id"] = app.Db.DegerTam("SELECT `uye_id` FROM `satis` WHERE `id` = ?", t.Tam("satis_id"));
        NoVer(app, t, "tahsilat", "makbuz_no", "M");
        decimal o = t.Ondalik("odenen_tutar");
        if (o > 0 && t.Bos("odeme_tarihi")) t["odeme_tarihi"] = TurkishFormat.Bugun();
        // A cancelled row keeps its status. Otherwise: paid in full gives odendi, partly paid
        // gives kismi, unpaid past its due date gives gecikti, and anything else gives planlandi.
        if (t.Metin("durum") != "iptal")
            t["durum"] = o >= t.Ondalik("tutar") ? "odendi" : o > 0 ? "kismi"
                : string.CompareOrdinal(Gun(t["vade_tarihi"]), TurkishFormat.Bugun()) < 0 ? "gecikti" : "planlandi";
    }

    /// <summary>Açık ve ödenmemiş kalanı olan satırın vadesinden bugüne gün; vadesi gelmemişse 0.</summary>
    public static int GecikmeGun(Kayit t) => t.Metin("durum") is "odendi" or "iptal" || t.Bos("vade_tarihi") || t.Ondalik("odenen_tutar") >= t.Ondalik("tutar")
        ? 0 : Math.Max(0, GunArasi(Gun(t["vade_tarihi"]), TurkishFormat.Bugun()));

    /// <summary>Vadesi toleransGun'den fazla geçmiş açık satırların ödenmemiş toplamı.</summary>
    public static decimal UyeBorc(Uygulama app, long uyeId, int toleransGun = 0) => app.Db.DegerOndalik(
        "SELECT COALESCE(SUM(`tutar` - COALESCE(`odenen_tutar`, 0)), 0) FROM `tahsilat` WHERE `uye_id` = ? AND `durum` IN ('planlandi','kismi','gecikti') AND `vade_tarihi` < ?",
        uyeId, TurkishFormat.TarihEkle(TurkishFormat.Bugun(), -toleransGun));
}
