-- Blizzard database: every table the server reads and writes, with the data its jobs need.
-- Integers that the loaders cast with (int) are signed INT; text they cast with (string) is NOT NULL;
-- '0'/'1' enums are the booleans that BlizzardSystem.ConvertEnumToBool reads.

CREATE TABLE users (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  username VARCHAR(50) NOT NULL,
  name VARCHAR(100) NOT NULL DEFAULT '',
  ssoTicket VARCHAR(100) NOT NULL DEFAULT '',
  lastaccess VARCHAR(50) NOT NULL DEFAULT '',
  motto VARCHAR(100) NOT NULL DEFAULT '',
  gender ENUM('M','F') NOT NULL DEFAULT 'M',
  figure VARCHAR(255) NOT NULL DEFAULT '',
  `rank` INT NOT NULL DEFAULT 1,
  credits INT NOT NULL DEFAULT 0,
  pixels INT NOT NULL DEFAULT 0,
  maxrooms INT NOT NULL DEFAULT 10,
  achievementpoints INT NOT NULL DEFAULT 0,
  achievements TEXT NOT NULL,
  roomfavourites TEXT NOT NULL,
  questcompleted TEXT NOT NULL,
  roomhome INT NOT NULL DEFAULT 0,
  connected ENUM('0','1') NOT NULL DEFAULT '0'
);

CREATE TABLE users_subscriptions (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  userid INT NOT NULL,
  subscription_id VARCHAR(50) NOT NULL,
  sub_activated INT NOT NULL,
  sub_finished INT NOT NULL,
  usedgifts INT NOT NULL DEFAULT 0,
  useddays INT NOT NULL DEFAULT 1
);

CREATE TABLE club_gifts (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  type VARCHAR(10) NOT NULL DEFAULT 's',
  spriteid INT NOT NULL,
  is_vip ENUM('0','1') NOT NULL DEFAULT '0',
  days INT NOT NULL DEFAULT 31
);

CREATE TABLE wordfilter (
  word VARCHAR(100) NOT NULL
);

CREATE TABLE users_badges (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  userid INT NOT NULL,
  badgeid VARCHAR(50) NOT NULL,
  badgeslot INT NOT NULL DEFAULT 0
);

CREATE TABLE users_wardrobe (
  userid INT NOT NULL,
  pos INT NOT NULL,
  look VARCHAR(255) NOT NULL,
  gender ENUM('M','F') NOT NULL DEFAULT 'M'
);

CREATE TABLE soundtracks (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  title VARCHAR(100) NOT NULL,
  soundtrack TEXT NOT NULL,
  creator_id INT NOT NULL,
  creator_name VARCHAR(50) NOT NULL
);

CREATE TABLE achievements (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  category VARCHAR(50) NOT NULL,
  levels VARCHAR(255) NOT NULL,
  levelrewards VARCHAR(255) NOT NULL,
  levelpointrewards VARCHAR(255) NOT NULL,
  totallevels INT NOT NULL DEFAULT 1,
  have_one_level INT NOT NULL DEFAULT 0
);

CREATE TABLE furniture (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  type ENUM('s','i') NOT NULL DEFAULT 's',
  spriteid INT NOT NULL,
  length INT NOT NULL DEFAULT 1,
  width INT NOT NULL DEFAULT 1,
  height DOUBLE NOT NULL DEFAULT 0,
  can_sit ENUM('0','1') NOT NULL DEFAULT '0',
  can_walk ENUM('0','1') NOT NULL DEFAULT '0',
  can_stack ENUM('0','1') NOT NULL DEFAULT '1',
  can_trade ENUM('0','1') NOT NULL DEFAULT '1',
  can_recycle ENUM('0','1') NOT NULL DEFAULT '1',
  can_sell ENUM('0','1') NOT NULL DEFAULT '1',
  interactor VARCHAR(50) NOT NULL DEFAULT 'default'
);

CREATE TABLE users_items (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  userid INT NOT NULL,
  itemid INT NOT NULL,
  extradata VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE rooms_models (
  name VARCHAR(50) NOT NULL PRIMARY KEY,
  door_x INT NOT NULL,
  door_y INT NOT NULL,
  door_z INT NOT NULL,
  door_dir INT NOT NULL,
  heightmap TEXT NOT NULL
);

CREATE TABLE rooms (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ownerid INT NOT NULL,
  name VARCHAR(100) NOT NULL,
  description VARCHAR(255) NOT NULL DEFAULT '',
  state INT NOT NULL DEFAULT 0,
  maxusers INT NOT NULL DEFAULT 10,
  score INT NOT NULL DEFAULT 0,
  category INT NOT NULL DEFAULT 0,
  tags VARCHAR(255) NOT NULL DEFAULT '',
  model VARCHAR(50) NOT NULL,
  public_room ENUM('0','1') NOT NULL DEFAULT '0',
  icon_bg INT NOT NULL DEFAULT 0,
  icon_fg INT NOT NULL DEFAULT 0,
  wall VARCHAR(50) NOT NULL DEFAULT '0',
  floor VARCHAR(50) NOT NULL DEFAULT '0',
  landscape VARCHAR(50) NOT NULL DEFAULT '0.0',
  pets ENUM('0','1') NOT NULL DEFAULT '0',
  petseat ENUM('0','1') NOT NULL DEFAULT '0',
  walkonusers ENUM('0','1') NOT NULL DEFAULT '0',
  hidewalls ENUM('0','1') NOT NULL DEFAULT '0'
);

CREATE TABLE rooms_items (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  room_id INT NOT NULL,
  furni_id INT NOT NULL,
  extradata VARCHAR(255) NOT NULL DEFAULT '',
  x INT NOT NULL DEFAULT 0,
  y INT NOT NULL DEFAULT 0,
  w VARCHAR(100) NOT NULL DEFAULT '',
  rot INT NOT NULL DEFAULT 0,
  moodlight VARCHAR(255) NOT NULL DEFAULT '',
  wired_string VARCHAR(255) NOT NULL DEFAULT '',
  wired_items VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE rooms_rights (
  roomid INT NOT NULL,
  userid INT NOT NULL
);

CREATE TABLE rooms_icons (
  roomid INT NOT NULL,
  itempos INT NOT NULL,
  itemid INT NOT NULL
);

CREATE TABLE navigator_categories (
  id INT NOT NULL PRIMARY KEY,
  caption VARCHAR(100) NOT NULL,
  minrank INT NOT NULL DEFAULT 1
);

CREATE TABLE users_friends (
  userid INT NOT NULL,
  friendid INT NOT NULL,
  categoryid INT NOT NULL DEFAULT 0,
  is_request ENUM('0','1') NOT NULL DEFAULT '0'
);

CREATE TABLE users_friends_categories (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  userid INT NOT NULL,
  name VARCHAR(50) NOT NULL
);

CREATE TABLE quests (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  category VARCHAR(50) NOT NULL,
  type VARCHAR(50) NOT NULL,
  subtype VARCHAR(50) NOT NULL DEFAULT '',
  extratype VARCHAR(50) NOT NULL DEFAULT '',
  award INT NOT NULL DEFAULT 0,
  countfurnis INT NOT NULL DEFAULT 1,
  usersactive TEXT NOT NULL
);

CREATE TABLE serials (
  user VARCHAR(50) NOT NULL,
  serial VARCHAR(100) NOT NULL,
  licensetype VARCHAR(50) NOT NULL
);

-- A room layout: 'x' is no floor, a digit is a floor square at that height. Rows end with char 13.
INSERT INTO rooms_models (name, door_x, door_y, door_z, door_dir, heightmap) VALUES
('model_a', 3, 5, 0, 2, 'xxxxxxxxxxxx\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxx000000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxx00000000\rxxxxxxxxxxxx\r');

INSERT INTO navigator_categories (id, caption, minrank) VALUES
(1, 'Salas de chat', 1),
(2, 'Juegos', 1),
(3, 'Comercio', 1),
(4, 'Fiestas', 1),
(5, 'Ayuda', 1),
(6, 'Staff', 5),
(8, 'Sin categoría', 1);
