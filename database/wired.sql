-- Wired: triggers (wf_trg_), effects (wf_act_), a lamp, floor tiles, a box and a Battle Banzai counter.
INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, interactor) VALUES
(50, 'wf_trg_enter_room', 's', 50, 1, 1, 0.1, '0', '1', 'default'),
(51, 'wf_trg_says_something', 's', 51, 1, 1, 0.1, '0', '1', 'default'),
(52, 'wf_trg_walks_on_furni', 's', 52, 1, 1, 0.1, '0', '1', 'default'),
(53, 'wf_trg_walks_off_furni', 's', 53, 1, 1, 0.1, '0', '1', 'default'),
(54, 'wf_trg_state_changed', 's', 54, 1, 1, 0.1, '0', '1', 'default'),
(55, 'wf_trg_periodically', 's', 55, 1, 1, 0.1, '0', '1', 'default'),
(56, 'wf_trg_game_starts', 's', 56, 1, 1, 0.1, '0', '1', 'default'),
(57, 'wf_trg_game_ends', 's', 57, 1, 1, 0.1, '0', '1', 'default'),
(58, 'wf_act_show_message', 's', 58, 1, 1, 0.1, '0', '1', 'default'),
(59, 'wf_act_teleport_to', 's', 59, 1, 1, 0.1, '0', '1', 'default'),
(60, 'wf_act_toggle_state', 's', 60, 1, 1, 0.1, '0', '1', 'default'),
(61, 'wf_act_move_rotate', 's', 61, 1, 1, 0.1, '0', '1', 'default'),
(62, 'wired_lamp', 's', 62, 1, 1, 1.0, '0', '0', 'default'),
(63, 'wired_tile', 's', 63, 1, 1, 0.1, '0', '1', 'default'),
(64, 'wired_box', 's', 64, 1, 1, 1.0, '0', '0', 'default'),
(65, 'bb_counter', 's', 65, 1, 1, 1.0, '0', '0', 'default');

-- Room 50 (model_a, door 3,5): each trigger with its effect on its square, a lamp on the
-- enter square, two tiles and a box. Room 51: the periodic trigger with a message.
INSERT INTO rooms (id, ownerid, name, description, model, tags) VALUES
(50, 1, 'Sala de wired', 'Disparadores y efectos', 'model_a', 'wired'),
(51, 1, 'Sala periodica', 'Disparador periodico', 'model_a', 'wired');

INSERT INTO rooms_items (id, room_id, furni_id, extradata, x, y, rot) VALUES
(50, 50, 50, '0', 10, 2, 0),
(51, 50, 58, '0', 10, 2, 0),
(52, 50, 62, '0', 10, 2, 0),
(53, 50, 51, '0', 10, 4, 0),
(54, 50, 60, '0', 10, 4, 0),
(55, 50, 52, '0', 10, 6, 0),
(56, 50, 59, '0', 10, 6, 0),
(57, 50, 63, '0', 6, 8, 0),
(58, 50, 63, '0', 8, 10, 0),
(59, 50, 53, '0', 10, 8, 0),
(60, 50, 58, '0', 10, 8, 0),
(61, 50, 54, '0', 10, 10, 0),
(62, 50, 61, '0', 10, 10, 0),
(63, 50, 64, '0', 7, 6, 0),
(64, 50, 56, '0', 10, 12, 0),
(65, 50, 58, '0', 10, 12, 0),
(66, 50, 57, '0', 10, 12, 0),
(67, 50, 65, '30', 5, 12, 0),
(68, 51, 55, '0', 5, 2, 0),
(69, 51, 58, '0', 5, 2, 0);
