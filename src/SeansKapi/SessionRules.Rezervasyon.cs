/*
 * Enforces class-session booking rules and keeps session counters, capacities and waitlists
 * consistent. Session hooks set the end time and capacity, reject overlaps, and carry a
 * cancellation or a date or instructor change to the bookings. Device hooks recompute the capacity
 * of future sessions and reseat or waitlist members whose device left service. RezOnce picks a
 * membership and device, decides seat or waitlist, and classifies cancellations as on time or
 * late. RezSonra and RezSilSonra refresh counters and memberships, and Terfi promotes waitlisted
 * bookings through the same save path. YoklamaTamamla settles credits at attendance, and
 * HaftaKopyala repeats a week's schedule.
 */
using CY.Veri;

namespace SeansKapi;

// Ders seansları, aletler, rezervasyon, bekleme listesi, iptal, yoklama ve hafta kopyalama kuralları.
public static partial class SessionRules
{
    /// <summary>
    /// Option passed to every cascaded Kaydet call in this file.
    /// </summary>
    static readonly KaydetSecenek Ses = KaydetSecenek.SessizSecenek;
    /// <summary>Yer tutan rezervasyon durumları (SQL listesi).</summary>
    const string Yer = "('rezerve','katildi','gelmedi')";

    /// <summary>
    /// Same statuses as Yer, checked in C#. A null booking holds no seat.
    /// </summary>
    static bool Koltuk(Kayit? r) => r?.Metin("durum") is "rezerve" or "katildi" or "gelmedi";
    static Kayit Tip(Uygulama app, Kayit s) => app.Bul("ders_tipi", s.Tam("ders_tipi_id")) ?? new();
    /// <summary>
    /// An empty or 'yok' device type means capacity comes from the area's person limit and no
    /// device is assigned.
    /// </summary>
    static bool Aletsiz(Kayit tip) => tip.Metin("alet_turu") is "" or "yok";

    /// <summary>Çalışır alet (aletsiz derste salon kişi) sayısı, ders tipinin kontenjanıyla sınırlı.</summary>
    static long Kapasite(Uygulama app, Kayit s, Kayit tip)
    {
        // A missing area gives 0. Only active devices of the class type's kind in this area are
        // counted.
        long n = Aletsiz(tip) ? app.Bul("salon_alan", s.Tam("salon_alan_id"))?.Tam("kapasite_kisi") ?? 0
            : app.Db.DegerTam("SELECT COUNT(*) FROM `alet` WHERE `salon_alan_id` = ? AND `tur` = ? AND `durum` = 'aktif'", s["salon_alan_id"], tip["alet_turu"]);
        // A positive default capacity caps the count: 12 active devices with varsayilan_kapasite
        // 10 gives 10, while 0 leaves 12.
        var v = tip.Tam("varsayilan_kapasite");
        return v > 0 ? Math.Min(n, v) : n;
    }

    /// <summary>Seansta boş çalışır alet: önce üyenin tercihi, sonra yerleşim sırası; yoksa 0.</summary>
    static long BosAlet(Uygulama app, Kayit s, Kayit tip, Kayit r) => app.Db.DegerTam(
        "SELECT `id` FROM `alet` WHERE `salon_alan_id` = ? AND `tur` = ? AND `durum` = 'aktif' AND `id` NOT IN (SELECT `alet_id` FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `id` != ? AND `alet_id` IS NOT NULL AND `durum` IN " + Yer
        + ") ORDER BY `id` = (SELECT `tercih_alet_id` FROM `uye` WHERE `id` = ?) DESC, `konum_sira`, `kod` LIMIT 1", s["salon_alan_id"], tip["alet_turu"], s.Id, r.Id, r["uye_id"]);

    /// <summary>
    /// Builds a correlated subquery that counts a session's bookings in the given statuses; it only
    /// works inside an UPDATE of ders_seans.
    /// </summary>
    static string Say(string d) => "(SELECT COUNT(*) FROM `rezervasyon` r WHERE r.`ders_seans_id` = `ders_seans`.`id` AND r.`durum` IN " + d + ")";

    /// <summary>
    /// Recomputes all three counters from the bookings instead of adjusting them, so repeated calls
    /// give the same result.
    /// </summary>
    static void Sayac(Uygulama app, long sid) => app.Db.Calistir("UPDATE `ders_seans` SET `dolu_sayisi` = " + Say(Yer) + ", `bekleyen_sayisi` = "
        + Say("('bekleme')") + ", `katilan_sayisi` = " + Say("('katildi')") + " WHERE `id` = ?", sid);

    /// <summary>Boş yer varsa ve kapanış süresine girilmediyse bekleyenler sırayla derse alınır; uygun olmayan atlanır.</summary>
    static void Terfi(Uygulama app, long sid)
    {
        var s = app.Bul("ders_seans", sid)!;
        var k = Ayar(app, "bekleme_kapanis_saat", 2);
        // Promotion stops once the session is no longer planned or starts within
        // bekleme_kapanis_saat hours (default 2). A setting of 0 removes the time cutoff.
        if (s.Metin("durum") != "planli" || k > 0 && (decimal)(SeansZamani(s) - Simdi()).TotalHours < k) return;
        // Each waiting booking is saved as rezerve in queue order. A Hata from the booking rules,
        // such as no seat left, is swallowed so the next one is tried.
        foreach (var b in app.Db.Satirlar("SELECT `id` FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `durum` = 'bekleme' ORDER BY `bekleme_sirasi`, `id`", sid))
            try { app.Kaydet("rezervasyon", new Kayit { ["durum"] = "rezerve" }, b.Id, null, Ses); } catch (Hata) { }
    }

    /// <summary>
    /// A freeze covers the date when its inclusive range contains it.
    /// </summary>
    static bool Donuk(Uygulama app, long uyelik, string t) =>
        app.Db.DegerTam("SELECT COUNT(*) FROM `dondurma` WHERE `uyelik_id` = ? AND `durum` = 'onaylandi' AND `baslangic_tarihi` <= ? AND `bitis_tarihi` >= ?", uyelik, t, t) > 0;

    /// <summary>Seans tarihinde geçerli, kategorisi uyan, dondurulmamış, kredisi ve haftalık hakkı olan, önce bitecek üyelik.</summary>
    static long UyelikSec(Uygulama app, Kayit r, Kayit s, Kayit tip)
    {
        var t = Gun(s["tarih"]);
        var hb = HaftaBasi(t);
        string? neden = null;
        // Memberships valid on the session date are tried with the booking's current membership
        // first, then the one ending soonest.
        foreach (var m in app.Db.Satirlar("SELECT u.*, p.`gecerli_kategoriler` FROM `uyelik` u LEFT JOIN `paket` p ON p.`id` = u.`paket_id` WHERE u.`uye_id` = ? AND u.`durum` IN ('aktif','beklemede','donduruldu') "
            + "AND u.`baslangic_tarihi` <= ? AND u.`bitis_tarihi` >= ? ORDER BY u.`id` = ? DESC, u.`bitis_tarihi`, u.`id`", r["uye_id"], t, t, r.Tam("uyelik_id")))
        {
            // An empty category list, or one holding only "0", accepts every category.
            var kat = m.Metin("gecerli_kategoriler").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Where(x => x != "0").ToList();
            if (kat.Count > 0 && !kat.Contains(tip.Metin("kategori"))) continue;
            // e is a rejection reason. It is null when credit is short and empty when the
            // membership fits. Packages with toplam_seans 0 skip the credit check. The weekly
            // limit counts seat-holding bookings from the week start through six days later.
            var e = Donuk(app, m.Id, t) ? "Üyenin paketi bu tarihte dondurulmuş."
                : m.Tam("toplam_seans") > 0 && m.Ondalik("kalan_seans") < tip.Ondalik("kredi_degeri") ? null
                : m.Tam("haftalik_limit") > 0 && app.Db.DegerTam("SELECT COUNT(*) FROM `rezervasyon` WHERE `uyelik_id` = ? AND `durum` IN " + Yer
                    + " AND `seans_tarihi` BETWEEN ? AND ?", m.Id, hb, TurkishFormat.TarihEkle(hb, 6)) >= m.Tam("haftalik_limit")
                    ? "Paketin haftalık ders sınırı (" + m.Tam("haftalik_limit") + ") doldu." : "";
            if (e == "") return m.Id;
            // Keeps the first specific reason. A credit shortage leaves it unset, so that case
            // ends with the generic message.
            neden ??= e;
        }
        throw new Hata(neden ?? "Üyenin bu derse geçerli, seansı kalmış paketi yok.");
    }

    public static void SeansOnce(Kayit s, Kayit? eski, Uygulama app)
    {
        var tip = Tip(app, s);
        s["tarih"] = Gun(s["tarih"]);
        s["baslangic_saati"] = SaatMetni(s["baslangic_saati"]);
        // bitiş ve çakışma yalnızca yeni seansta ya da zamanı, tipi, salonu veya eğitmeni değişince
        var degisti = eski is null || new[] { "tarih", "baslangic_saati", "ders_tipi_id", "salon_alan_id", "egitmen_id" }.Any(a => s.Metin(a) != eski.Metin(a));
        // The end time is recomputed only when one of these fields changed, so a stored end time
        // is kept on unrelated edits.
        if (degisti) s["bitis_saati"] = SaatMetni(SeansZamani(s).AddMinutes(tip.Tam("sure_dk")));
        // Capacity is reset only on creation or when the area or class type changes; device
        // changes reach it through AletSonra.
        if (eski is null || s.Tam("salon_alan_id") != eski.Tam("salon_alan_id") || s.Tam("ders_tipi_id") != eski.Tam("ders_tipi_id"))
            s["kapasite"] = Kapasite(app, s, tip);
        // The comparisons are strict, so a session ending at 10:50 does not clash with one
        // starting at 10:50. Cancelled sessions never clash.
        if (degisti && s.Metin("durum") != "iptal" && app.Db.DegerTam("SELECT COUNT(*) FROM `ders_seans` WHERE `id` != ? AND `durum` != 'iptal' AND `tarih` = ? AND (`salon_alan_id` = ? OR `egitmen_id` = ?) "
            + "AND `baslangic_saati` < ? AND `bitis_saati` > ?", s.Id, s["tarih"], s["salon_alan_id"], s["egitmen_id"], s["bitis_saati"], s["baslangic_saati"]) > 0)
            throw new Hata("Bu saatte salonda ya da eğitmende başka bir seans var (çakışma).");
    }

    public static void SeansSonra(Kayit s, Kayit? eski, Uygulama app)
    {
        // The cascade runs only on the move into iptal. Seated bookings get their credit refunded;
        // waitlisted ones keep their credit state.
        if (s.Metin("durum") == "iptal" && eski?.Metin("durum") != "iptal")
            foreach (var r in app.Db.Satirlar("SELECT * FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `durum` IN ('rezerve','bekleme')", s.Id))
                app.Kaydet("rezervasyon", new Kayit { ["durum"] = "ders_iptal", ["kredi_durumu"] = r.Metin("durum") == "rezerve" ? "iade" : r["kredi_durumu"] }, r.Id, null, Ses);
        // Keeps the date and instructor copied on bookings in step with the session on every save.
        app.Db.Calistir("UPDATE `rezervasyon` SET `seans_tarihi` = ?, `egitmen_id` = ? WHERE `ders_seans_id` = ?", s["tarih"], s["egitmen_id"], s.Id);
        // Runs after every save, so a capacity rise or a time change can admit waitlisted members.
        Terfi(app, s.Id);
    }

    public static void AletOnce(Kayit a, Kayit? eski)
    {
        if (a.Bos("durum")) a["durum"] = "aktif";
    }

    /// <summary>Alet durumu ya da salonu değişince salonların gelecek seanslarında kapasite güncellenir; çalışmayan
    /// aletteki üye boş alete, yoksa kredisi iade edilerek bekleme listesinin başına alınır.</summary>
    public static void AletSonra(Kayit a, Kayit? eski, Uygulama app)
    {
        // Only a new device, or a change of status or area, affects capacity.
        if (eski != null && a.Metin("durum") == eski.Metin("durum") && a.Tam("salon_alan_id") == eski.Tam("salon_alan_id")) return;
        // Both the current and the previous area are refreshed. With no previous record the second
        // parameter is NULL, which matches nothing. Sessions that already started today are
        // dropped in C#.
        foreach (var s in app.Db.Satirlar("SELECT * FROM `ders_seans` WHERE `durum` = 'planli' AND `salon_alan_id` IN (?, ?) AND `tarih` >= ?",
            a["salon_alan_id"], eski?["salon_alan_id"], TurkishFormat.Bugun()).Where(s => SeansZamani(s) > Simdi()))
        {
            var tip = Tip(app, s);
            app.Db.Calistir("UPDATE `ders_seans` SET `kapasite` = ? WHERE `id` = ?", Kapasite(app, s, tip), s.Id);
            // Finds seated bookings whose device is inactive or no longer in this session's area.
            foreach (var r in app.Db.Satirlar("SELECT r.* FROM `rezervasyon` r JOIN `alet` a ON a.`id` = r.`alet_id` WHERE r.`ders_seans_id` = ? AND r.`durum` = 'rezerve' "
                + "AND (a.`durum` != 'aktif' OR a.`salon_alan_id` != ?)", s.Id, s["salon_alan_id"]))
            {
                var y = BosAlet(app, s, tip, r);
                // With no free device the booking goes to the waitlist with its credit refunded.
                // Its bekleme_sirasi of 0 puts it ahead of regular entries, which start at 1.
                app.Kaydet("rezervasyon", y > 0 ? new Kayit { ["alet_id"] = y }
                    : new Kayit { ["durum"] = "bekleme", ["kredi_durumu"] = "iade", ["alet_id"] = null, ["bekleme_sirasi"] = 0 }, r.Id, null, Ses);
            }
            Terfi(app, s.Id);
        }
    }

    public static void RezOnce(Kayit r, Kayit? eski, Uygulama app)
    {
        var s = app.Bul("ders_seans", r.Tam("ders_seans_id")) ?? throw new Hata("Seans bulunamadı.");
        var tip = Tip(app, s);
        string d = r.Metin("durum"), e = eski?.Metin("durum") ?? "";
        // Date and instructor are copied on every save so weekly-limit and date queries can filter
        // bookings without a join.
        r["seans_tarihi"] = s["tarih"];
        r["egitmen_id"] = s["egitmen_id"];
        // Eligibility checks run only when the booking is created.
        if (eski is null)
        {
            var u = app.Bul("uye", r.Tam("uye_id")) ?? throw new Hata("Üye bulunamadı.");
            if (s.Metin("durum") != "planli") throw new Hata("Yalnızca planlı seansa rezervasyon yapılabilir.");
            if (u.Metin("durum") is not ("aktif" or "aday")) throw new Hata("Pasif ya da kara listedeki üye rezervasyon yapamaz.");
            // Cancelled and late-cancelled bookings do not block booking the same session again.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `uye_id` = ? AND `durum` IN ('rezerve','bekleme','katildi','gelmedi')", s.Id, u.Id) > 0)
                throw new Hata("Üyenin bu seansta zaten kaydı var.");
            if (SeviyeSira.GetValueOrDefault(u.Metin("seviye")) < SeviyeSira.GetValueOrDefault(tip.Metin("seviye")))
                throw new Hata("Üyenin seviyesi bu ders için yetersiz.");
            if (tip.Metin("seviye") == "hamile" && u.Bos("hamile")) throw new Hata("Hamile pilates derslerine yalnızca hamile üyeler yazılabilir.");
            // The ban is inclusive: an end date of today still blocks booking today.
            if (string.CompareOrdinal(Gun(u["rezervasyon_engel_bitis"]), TurkishFormat.Bugun()) >= 0)
                throw new Hata("Gelmeme cezası: üye " + TurkishFormat.TarihBicim(u["rezervasyon_engel_bitis"]) + " tarihine kadar rezervasyon yapamaz.");
        }
        // Seat allocation runs for new bookings and for waitlist promotions, so a promotion
        // re-selects the membership and device.
        if (eski is null || e == "bekleme" && d == "rezerve")
        {
            r["uyelik_id"] = UyelikSec(app, r, s, tip);
            var alet = Aletsiz(tip) ? 0 : BosAlet(app, s, tip, r);
            // A seat needs the headcount below kapasite and, for device classes, a free device.
            var yer = app.Db.DegerTam("SELECT COUNT(*) FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `durum` IN " + Yer, s.Id) < s.Tam("kapasite") && (Aletsiz(tip) || alet > 0);
            // A new booking with no room joins the waitlist; a promotion with no room throws, and
            // Terfi catches it.
            if (!yer && eski != null) throw new Hata("Seansta boş yer yok.");
            r["durum"] = yer ? "rezerve" : "bekleme";
            r["kredi"] = tip.Ondalik("kredi_degeri");
            // Credit is blocked only for a seat. A waitlisted booking holds no credit until
            // promoted.
            r["kredi_durumu"] = yer ? "bloke" : "yok";
            r["alet_id"] = alet > 0 ? alet : null;
            // The queue position is one past the highest waiting position, so the first waiter
            // gets 1.
            if (!yer) r["bekleme_sirasi"] = app.Db.DegerTam("SELECT COALESCE(MAX(`bekleme_sirasi`), 0) + 1 FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `durum` = 'bekleme'", s.Id);
        }
        else if (d == "iptal" && e == "gec_iptal")
        {
            // yöneticinin geç iptali geçersiz sayması
            r["kredi_durumu"] = "iade";
            r["ucretsiz_gec_iptal"] = 0;
        }
        else if (d == "iptal" && e == "rezerve")
        {
            // A supplied iptal_zamani is parsed with the invariant culture and rewritten in one
            // fixed format, so the monthly LIKE match below works.
            var z = r.Bos("iptal_zamani") ? Simdi() : DateTime.Parse(r.Metin("iptal_zamani"), Inv);
            r["iptal_zamani"] = z.ToString("yyyy-MM-dd HH:mm:ss", Inv);
            r["kredi_durumu"] = "iade";
            // zamanında iptal; iptal edilen ya da o gün dondurulan paketin iptalleri de geç sayılmaz
            var m = app.Bul("uyelik", r.Tam("uyelik_id")) ?? new();
            // The threshold is the class type's hours, else the setting (default 12). With 12 h,
            // cancelling 13 h before start refunds the credit and 11 h before is late. The
            // exceptions are a cancelled membership or a freeze on the session date.
            if ((decimal)(SeansZamani(s) - z).TotalHours >= (tip.Bos("iptal_suresi_saat") ? Ayar(app, "iptal_suresi_saat", 12) : tip.Ondalik("iptal_suresi_saat"))
                || m.Metin("durum") == "iptal" || Donuk(app, m.Id, Gun(s["tarih"]))) return;
            r["durum"] = "gec_iptal";
            // Free late cancels are counted per calendar month of iptal_zamani. With
            // aylik_ucretsiz_gec_iptal 1 and one free cancel already used this month, hak is
            // false.
            var hak = m.Tam("aylik_ucretsiz_gec_iptal") > app.Db.DegerTam("SELECT COUNT(*) FROM `rezervasyon` WHERE `uyelik_id` = ? "
                + "AND `durum` = 'gec_iptal' AND `ucretsiz_gec_iptal` = 1 AND `iptal_zamani` LIKE ?", r.Tam("uyelik_id"), z.ToString("yyyy-MM", Inv) + "%");
            r["ucretsiz_gec_iptal"] = hak ? 1 : 0;
            if (hak) return;
            r["kredi_durumu"] = "yandi";
            // A charged late cancel burns credit scaled by gec_iptal_kredi_orani (default 100), so
            // 1 credit at 50 burns 0.5.
            r["kredi"] = Yuvarla(r.Ondalik("kredi") * Ayar(app, "gec_iptal_kredi_orani", 100) / 100);
        }
    }

    /// <summary>Sayaçlar ve üyelik(ler) yenilenir; yer boşaldıysa bekleme listesi yürür.</summary>
    static void RezGuncelle(Uygulama app, Kayit r, long eskiUyelik, bool bosaldi)
    {
        Sayac(app, r.Tam("ders_seans_id"));
        // Refreshes both the current and the previous membership when a booking moved between
        // them, skipping 0 and duplicates.
        foreach (var id in new[] { r.Tam("uyelik_id"), eskiUyelik }.Where(x => x > 0).Distinct()) UyelikYenile(app, id);
        if (bosaldi) Terfi(app, r.Tam("ders_seans_id"));
    }

    /// <summary>
    /// bosaldi is true only when the old state held a seat and the new one does not.
    /// </summary>
    public static void RezSonra(Kayit r, Kayit? eski, Uygulama app) => RezGuncelle(app, r, eski?.Tam("uyelik_id") ?? 0, Koltuk(eski) && !Koltuk(r));

    public static void RezSilOnce(Kayit r, Uygulama app)
    {
        if (r.Metin("durum") is "katildi" or "gelmedi" || r.Metin("kredi_durumu") == "yandi")
            throw new Hata("Yoklaması alınmış ya da kredisi yanmış rezervasyon silinemez.");
    }

    /// <summary>
    /// Deleting a seated booking frees its seat, so the waitlist moves.
    /// </summary>
    public static void RezSilSonra(Kayit r, Uygulama app) => RezGuncelle(app, r, 0, Koltuk(r));

    /// <summary>Katılan kredisini kullanır, gelmeyenin kredisi yanar; seviyeler yükselir, gelmeme cezası işlenir; katılım sayısı döner.</summary>
    public static int YoklamaTamamla(Uygulama app, long seansId, Dictionary<long, string> isaret, List<long> yukselt)
    {
        var s = app.Bul("ders_seans", seansId) ?? throw new Hata("Seans bulunamadı.");
        if (s.Metin("durum") == "iptal") throw new Hata("İptal edilmiş seansın yoklaması alınamaz.");
        if (!s.Bos("hakedis_id")) throw new Hata("Hakedişe giren seansın yoklaması değiştirilemez.");
        return app.Db.Islem(() =>
        {
            var n = 0;
            // Only seat-holding bookings are marked; waitlisted ones are left as they are.
            foreach (var r in app.Db.Satirlar("SELECT `id` FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `durum` IN " + Yer, seansId))
            {
                // Any booking not marked katildi in isaret, including one missing from it, becomes
                // gelmedi with its credit burned.
                var k = isaret.GetValueOrDefault(r.Id) == "katildi";
                if (k) n++;
                app.Kaydet("rezervasyon", new Kayit { ["durum"] = k ? "katildi" : "gelmedi", ["kredi_durumu"] = k ? "kullanildi" : "yandi" }, r.Id, null, Ses);
            }
            foreach (var id in yukselt)
                app.Db.Calistir("UPDATE `uye` SET `seviye` = CASE `seviye` WHEN 'baslangic' THEN 'orta' WHEN 'orta' THEN 'ileri' ELSE `seviye` END WHERE `id` = ?", id);
            var esik = Ayar(app, "gelmedi_ceza_esigi", 3);
            // A member who missed this session and has at least esik no-shows dated in the last 30
            // days is banned until today plus rezervasyon_engel_gun (default 7). With esik 3, the
            // third miss triggers the ban; esik 0 disables it.
            if (esik > 0)
                app.Db.Calistir("UPDATE `uye` SET `rezervasyon_engel_bitis` = ? WHERE `id` IN (SELECT `uye_id` FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `durum` = 'gelmedi') "
                    + "AND (SELECT COUNT(*) FROM `rezervasyon` r WHERE r.`uye_id` = `uye`.`id` AND r.`durum` = 'gelmedi' AND r.`seans_tarihi` >= ?) >= ?",
                    TurkishFormat.TarihEkle(TurkishFormat.Bugun(), (int)Ayar(app, "rezervasyon_engel_gun", 7)), seansId, TurkishFormat.TarihEkle(TurkishFormat.Bugun(), -30), esik);
            // Marks the session held (yapildi), which is the status HakedisOlustur selects.
            app.Kaydet("ders_seans", new Kayit { ["durum"] = "yapildi", ["yoklama_tamam"] = 1, ["yoklama_zamani"] = Simdi().ToString("yyyy-MM-dd HH:mm:ss", Inv) }, seansId, null, Ses);
            return n;
        });
    }

    /// <summary>Haftanın iptal edilmemiş seansları sonraki haftalara; var olan ya da çakışan seanslar atlanır.</summary>
    public static (int uretilen, int atlanan) HaftaKopyala(Uygulama app, string haftaBasi, int adet, long? salonId = null)
    {
        int u = 0, a = 0;
        // The source week runs from haftaBasi through six days later; the area filter is applied
        // in C#.
        var kaynak = app.Db.Satirlar("SELECT * FROM `ders_seans` WHERE `tarih` BETWEEN ? AND ? AND `durum` != 'iptal' ORDER BY `tarih`, `baslangic_saati`",
            haftaBasi, TurkishFormat.TarihEkle(haftaBasi, 6)).Where(s => salonId is null || s.Tam("salon_alan_id") == salonId).ToList();
        for (var k = 1; k <= adet; k++)
            foreach (var s in kaynak)
                try
                {
                    // Each copy lands 7 × k days later. Any Hata during the save, such as a clash,
                    // counts as skipped.
                    app.Kaydet("ders_seans", new Kayit
                    {
                        ["tarih"] = TurkishFormat.TarihEkle(Gun(s["tarih"]), 7 * k), ["baslangic_saati"] = s["baslangic_saati"], ["ders_tipi_id"] = s["ders_tipi_id"],
                        ["salon_alan_id"] = s["salon_alan_id"], ["egitmen_id"] = s["egitmen_id"], ["durum"] = "planli",
                    }, null, null, Ses);
                    u++;
                }
                catch (Hata) { a++; }
        return (u, a);
    }
}
