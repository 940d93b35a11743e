-- Quests: Room.cs advances them by these fixed ids (10 PLACE_ITEM, 3 ENTER_OTHER_USERS_ROOM,
-- 11 PICKUP_ITEM, 2 MOVE_ITEM, 9 ROTATE_ITEM, 12 SWITCH_ITEM_STATE). award is the pixels paid,
-- countfurnis the actions needed, usersactive the users who accepted it ("id;id;").
INSERT INTO quests (id, category, type, subtype, extratype, award, countfurnis, usersactive) VALUES
(2, 'room_builder', 'MOVE_ITEM', '', '', 10, 1, ''),
(3, 'explore', 'ENTER_OTHER_USERS_ROOM', '', '', 10, 1, ''),
(9, 'room_builder', 'ROTATE_ITEM', '', '', 10, 1, ''),
(10, 'room_builder', 'PLACE_ITEM', '', '', 10, 1, ''),
(11, 'room_builder', 'PICKUP_ITEM', '', '', 10, 1, ''),
(12, 'room_builder', 'SWITCH_ITEM_STATE', '', '', 10, 1, '');
