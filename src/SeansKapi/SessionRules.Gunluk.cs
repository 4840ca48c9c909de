using CY.Veri;

namespace SeansKapi;

// Günlük güncelleme ve yenileme listesi.
public static partial class SessionRules
{
    const string AcikUyelik = "('aktif','donduruldu','beklemede')";

    /// <summary>Günde bir kez (zorla ile her çağrıda): açık üyeliklerin durumu ve bitişi, vadesi geçen taksitler, süresi dolan rezervasyon engelleri.</summary>
    public static void GunlukGuncelle(Uygulama app, bool zorla = false)
    {
        var bugun = TurkishFormat.Bugun();
        if (!zorla && app.Ayar("gunluk_guncelleme") == bugun) return;
        app.Db.Islem(() =>
        {
            foreach (var u in app.Db.Satirlar("SELECT `id` FROM `uyelik` WHERE `durum` IN " + AcikUyelik)) UyelikYenile(app, u.Id);
            app.Db.Calistir("UPDATE `tahsilat` SET `durum` = 'gecikti' WHERE `durum` = 'planlandi' AND `vade_tarihi` < ?", bugun);
            app.Db.Calistir("UPDATE `uye` SET `rezervasyon_engel_bitis` = NULL WHERE `rezervasyon_engel_bitis` < ?", bugun);
            app.AyarYaz("gunluk_guncelleme", bugun);
        });
    }

    /// <summary>Kalanı 2 ve altı ya da 7 gün içinde biten açık üyelikler (_paket = paket adı), bitişe göre;
    /// üyenin daha yeni açık üyeliği varsa (yenilemiş) alınmaz.</summary>
    public static List<Kayit> YenilemeListesi(Uygulama app) => app.Db.Satirlar(
        "SELECT u.*, p.`ad` AS `_paket` FROM `uyelik` u LEFT JOIN `paket` p ON p.`id` = u.`paket_id` WHERE u.`durum` IN " + AcikUyelik
        + " AND ((u.`toplam_seans` > 0 AND u.`kalan_seans` <= 2) OR u.`bitis_tarihi` <= ?) AND NOT EXISTS (SELECT 1 FROM `uyelik` y WHERE y.`uye_id` = u.`uye_id`"
        + " AND y.`id` > u.`id` AND y.`durum` IN " + AcikUyelik + ") ORDER BY u.`bitis_tarihi`, u.`id`", TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 7)).ToList();
}
