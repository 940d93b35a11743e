-- Example data: users to log in with (the client sends a ticket whose characters 2 to 10 are
-- users.ssoTicket), a room and some inventory.
INSERT INTO users (id, username, name, ssoTicket, lastaccess, motto, gender, figure, `rank`, credits, pixels, maxrooms, achievements, roomfavourites, questcompleted) VALUES
(1, 'admin', 'Administrador', 'admin-sso', '14-12-2026', 'Fundador', 'M', 'hd-180-1.ch-210-66.lg-270-82.sh-290-91', 9, 1000, 500, 20, '', '', ''),
(2, 'usuario', 'Usuario', 'user1-sso', '14-12-2026', 'Hola', 'F', 'hd-600-1.ch-630-62.lg-695-62', 1, 100, 50, 5, '', '', ''),
(3, 'amigo', 'Amigo', 'user2-sso', '14-12-2026', 'Buenas', 'M', 'hd-180-1.ch-210-66.lg-270-82', 1, 100, 50, 5, '', '', '');

INSERT INTO rooms (id, ownerid, name, description, model, tags) VALUES
(1, 1, 'Sala del admin', 'La primera sala', 'model_a', 'admin;chat');

INSERT INTO users_items (userid, itemid, extradata) VALUES
(1, 1, ''),
(1, 2, '');

-- A room of another user in category 8, and admin and amigo as friends.
INSERT INTO rooms (id, ownerid, name, description, model, category, tags) VALUES
(2, 3, 'Sala de amigo', 'Musica y charla', 'model_a', 8, 'amigo;musica');

INSERT INTO users_friends (userid, friendid, categoryid, is_request) VALUES
(1, 3, 0, '0'),
(3, 1, 0, '0');
