-- Databases, user and tables of the example program (dbexample) and of the tests (dbtest).
-- Loaded by setup/setup.sh; running it again puts every table back to its first state.
DROP DATABASE IF EXISTS dbexample;
CREATE DATABASE dbexample;
CREATE TABLE dbexample.Accounts (
    AccountNumber INT NOT NULL PRIMARY KEY,
    FirstName VARCHAR(50),
    LastName VARCHAR(50)
);
INSERT INTO dbexample.Accounts VALUES (12345, 'John', 'Smith');

DROP DATABASE IF EXISTS dbtest;
CREATE DATABASE dbtest;
CREATE TABLE dbtest.items (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(50) NOT NULL,
    qty INT,
    price DOUBLE,
    color ENUM('red', 'green', 'blue'),
    tags SET('new', 'used')
);
CREATE TABLE dbtest.codes (
    code VARCHAR(10) NOT NULL UNIQUE,
    label VARCHAR(50)
);
CREATE TABLE dbtest.counter (
    idnum INT NOT NULL,
    other INT NOT NULL
);
INSERT INTO dbtest.counter VALUES (0, 100);
DELIMITER //
CREATE PROCEDURE dbtest.add_item(IN p_name VARCHAR(50), IN p_qty INT, OUT p_id INT)
BEGIN
    INSERT INTO items (name, qty) VALUES (p_name, p_qty);
    SET p_id = LAST_INSERT_ID();
END //
DELIMITER ;

CREATE USER IF NOT EXISTS 'dbuser'@'localhost';
ALTER USER 'dbuser'@'localhost' IDENTIFIED BY 'dbpass';
GRANT ALL PRIVILEGES ON dbexample.* TO 'dbuser'@'localhost';
GRANT ALL PRIVILEGES ON dbtest.* TO 'dbuser'@'localhost';
FLUSH PRIVILEGES;
