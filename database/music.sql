-- Jukebox: example soundtracks (two by admin, one by usuario) and a music player in room 1.
INSERT INTO soundtracks (id, title, soundtrack, creator_id, creator_name) VALUES
(1, 'Primera cancion', '1:4:8:2;2:6:4:2', 1, 'admin'),
(2, 'Segunda cancion', '1:3:4:4;2:5:8:4', 1, 'admin'),
(3, 'Cancion de usuario', '1:2:2:4', 2, 'usuario');

INSERT INTO furniture (id, name, type, spriteid, length, width, height, interactor) VALUES
(130, 'jukebox', 's', 130, 1, 1, 1.0, 'musicplayer');

INSERT INTO rooms_items (id, room_id, furni_id, extradata, x, y, rot) VALUES
(130, 1, 130, '0', 6, 3, 2);
