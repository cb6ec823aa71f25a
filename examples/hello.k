; hello.k: a few Kablok primitives, with what they write.
(display "Hello from Kablok")
(newline)
(display (list (+ 1 2) (* 2 3/4) (string-append "ab" "cd")))
(newline)
(display (reverse (list 1 2 3)))
(newline)
